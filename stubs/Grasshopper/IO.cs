// Stand-in of the host's GH_IO serialization: an in-memory chunk that reads back what was written.
using System;
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    /// <summary>
    /// Only the setters used here are declared; the host's GH_IWriter also has setters for other
    /// types, such as booleans, and overloads with and without an index.
    /// </summary>
    public interface GH_IWriter
    {
        GH_IWriter CreateChunk(string name);
        void SetInt32(string name, int value);
        void SetGuid(string name, int index, Guid value);
        void SetString(string name, int index, string value);
        void SetDouble(string name, int index, double value);
        void SetDoubleArray(string name, int index, double[] value);
    }

    public interface GH_IReader
    {
        GH_IReader FindChunk(string name);
        int GetInt32(string name);
        Guid GetGuid(string name, int index);
        string GetString(string name, int index);
        double GetDouble(string name, int index);
        double[] GetDoubleArray(string name, int index);
    }

    /// <summary>A chunk of named and indexed items; a missing item throws KeyNotFoundException, a missing chunk is null.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        private readonly Dictionary<string, GH_Chunk> _chunks = new Dictionary<string, GH_Chunk>();

        private static string Key(string name, int index) => name + "[" + index + "]";

        public GH_IWriter CreateChunk(string name) => _chunks[name] = new GH_Chunk();
        public GH_IReader FindChunk(string name) => _chunks.TryGetValue(name, out GH_Chunk chunk) ? chunk : null;

        public void SetInt32(string name, int value) => _items[name] = value;
        public void SetGuid(string name, int index, Guid value) => _items[Key(name, index)] = value;
        public void SetString(string name, int index, string value) => _items[Key(name, index)] = value;
        public void SetDouble(string name, int index, double value) => _items[Key(name, index)] = value;
        public void SetDoubleArray(string name, int index, double[] value) => _items[Key(name, index)] = (double[])value.Clone();

        public int GetInt32(string name) => (int)_items[name];
        public Guid GetGuid(string name, int index) => (Guid)_items[Key(name, index)];
        public string GetString(string name, int index) => (string)_items[Key(name, index)];
        public double GetDouble(string name, int index) => (double)_items[Key(name, index)];
        public double[] GetDoubleArray(string name, int index) => (double[])((double[])_items[Key(name, index)]).Clone();
    }
}
