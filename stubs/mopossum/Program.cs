// Stand-in of the solver program Solvers\mopossum.exe (see README). It talks to the plug-in line by
// line: it writes the parameters of a trial and reads back its objectives, and searches for real:
// random points first, then steps around the best one. With several objectives it keeps the
// non-dominated points and, with --hyper True, starts each line with their hypervolume.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal static class Program
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    private static int Main(string[] args)
    {
        var variables = new List<(double Lower, double Upper, bool Integer)>();
        int objectiveN = 1, maxEvaluations = 1000, seed = 0;
        bool hyper = false;
        double[] start = null;
        string algorithm = "";
        for (int i = 0; i < args.Length; i++)
        {
            string next = i + 1 < args.Length ? args[i + 1] : "";
            if (args[i] == "--param")
            {
                string[] parts = next.Split(';');
                for (int v = 0; v < int.Parse(parts[0], Invariant); v++)
                    variables.Add((double.Parse(parts[1 + 3 * v], Invariant), double.Parse(parts[2 + 3 * v], Invariant), parts[3 + 3 * v] == "1"));
            }
            else if (args[i].StartsWith("--objectiveN="))
                objectiveN = int.Parse(args[i].Substring("--objectiveN=".Length), Invariant);
            else if (args[i] == "--hyper")
                hyper = next == "True";
            else if (args[i] == "--max_evaluations")
                maxEvaluations = int.Parse(next, Invariant);
            else if (args[i] == "--rand_seed")
                seed = int.Parse(next, Invariant);
            else if (args[i] == "--x0")
                start = next.Split(',').Select(x => double.Parse(x, Invariant)).ToArray();
            else if (!args[i].StartsWith("--"))
                algorithm = args[i];
            if (args[i].StartsWith("--") && !args[i].Contains("="))
                i++;
        }
        if (variables.Count == 0)
        {
            Console.Error.WriteLine("mopossum: no variables given (--param)");
            return 1;
        }

        Random random = new Random(seed);
        int exploring = Math.Min(20, Math.Max(5, maxEvaluations / 10));
        var evaluated = new List<(double[] X, double[] F)>();
        for (int trial = 0; trial < maxEvaluations; trial++)
        {
            double[] x = NextPoint(trial, trial < exploring, variables, evaluated, start, random);
            string line = string.Join(",", x.Select(Format));
            if (objectiveN > 1 && hyper)
                line = Format(Hypervolume(evaluated.Select(e => e.F).ToList(), objectiveN)) + "," + line;
            Console.Out.WriteLine(line);
            Console.Out.Flush();
            string answer = Console.In.ReadLine();
            if (answer == null)
                break;
            double[] f = answer.Split(',').Select(s => double.Parse(s, Invariant)).ToArray();
            if (f.Length != objectiveN || f.Any(double.IsNaN))
                break;
            evaluated.Add((x, f));
        }
        var best = evaluated.OrderBy(e => e.F.Sum()).FirstOrDefault();
        Console.Out.WriteLine("Summary: " + algorithm + ", " + evaluated.Count + " evaluations" +
                              (best.X == null ? "" : ", best " + string.Join(",", best.F.Select(Format)) + " at " + string.Join(",", best.X.Select(Format))));
        return 0;
    }

    /// <summary>A whole number without a decimal point (3), else with one (3.25); never with an exponent.</summary>
    private static string Format(double value) => value.ToString("0.################", Invariant);

    /// <summary>A random point while exploring (the start point first, if given), else a shrinking step around the best.</summary>
    private static double[] NextPoint(int trial, bool explore, List<(double Lower, double Upper, bool Integer)> variables,
        List<(double[] X, double[] F)> evaluated, double[] start, Random random)
    {
        double[] x = new double[variables.Count];
        double[] centre = evaluated.Count == 0 ? null : evaluated.OrderBy(e => e.F.Sum()).First().X;
        double step = 0.2 * Math.Pow(0.97, trial);
        for (int i = 0; i < x.Length; i++)
        {
            var v = variables[i];
            double width = v.Upper - v.Lower;
            if (trial == 0 && start != null && i < start.Length)
                x[i] = v.Lower + start[i] * width;
            else if (explore || centre == null)
                x[i] = v.Lower + random.NextDouble() * width;
            else
                x[i] = centre[i] + (2 * random.NextDouble() - 1) * Math.Max(step * width, v.Integer ? 1 : 0);
            x[i] = Math.Max(v.Lower, Math.Min(v.Upper, v.Integer ? Math.Round(x[i]) : x[i]));
        }
        return x;
    }

    /// <summary>
    /// Hypervolume of the non-dominated points, measured against the worst value of each objective
    /// seen so far. That reference point only moves outward, so the volume never goes down as
    /// trials are added and grows as the front advances; it starts at 0.
    /// </summary>
    private static double Hypervolume(List<double[]> points, int objectiveN)
    {
        if (points.Count == 0)
            return 0;
        double[] reference = Enumerable.Range(0, objectiveN).Select(k => points.Max(p => p[k])).ToArray();
        List<double[]> front = points.Where(p => !points.Any(q => Dominates(q, p))).ToList();
        return Slice(front, reference, objectiveN);
    }

    private static bool Dominates(double[] a, double[] b) =>
        a.Zip(b, (x, y) => x <= y).All(t => t) && a.Zip(b, (x, y) => x < y).Any(t => t);

    /// <summary>Volume dominated by the points up to the reference point, sliced along the last objective.</summary>
    private static double Slice(List<double[]> points, double[] reference, int d)
    {
        if (points.Count == 0)
            return 0;
        if (d == 1)
            return reference[0] - points.Min(p => p[0]);
        List<double[]> sorted = points.OrderBy(p => p[d - 1]).ToList();
        double volume = 0;
        for (int i = 0; i < sorted.Count; i++)
        {
            double top = i + 1 < sorted.Count ? sorted[i + 1][d - 1] : reference[d - 1];
            volume += (top - sorted[i][d - 1]) * Slice(sorted.Take(i + 1).ToList(), reference, d - 1);
        }
        return volume;
    }
}
