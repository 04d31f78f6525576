/*
 * Declares a two-valued result, success or general failure, for operations.
 */
namespace NORSAVEX.Utility
{
    public enum ReturnTyp
    {
        Success,
        GeneralFailure
    }
}
