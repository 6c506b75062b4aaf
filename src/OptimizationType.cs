/*
 * Enums for objective direction and result origin, each with an Undefined member.
 */
namespace Opossum2_0_Proto_A
{
    public enum OptimizationType
    {
        Minimize,
        Maximize,
        Undefined,
    }

    public enum ResultSerializationStatus
    {
        ResultLoadedFromFile,
        ResultObtainedFromOptimizer,
        Undefined,
    }
}
