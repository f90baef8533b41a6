/*
 * Integer result codes, where zero means success and one an internal error.
 */
namespace IxdeDor
{
    public static class SNETAPIERROR
    {
        public const int SNETAPI_OK = 0;
        public const int SNETAPI_ERR_INTERNAL = 1;
    }
}
