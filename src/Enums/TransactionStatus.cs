/*
 * Stages of a terminal transaction, from New and Process through Success or the failure states,
 * plus Canceling, carried in pipeline data and results.
 */
namespace Plugin.App.Enums
{
    public enum TransactionStatus
    {
        New = 0,
        Process = 1,
        Update = 2,
        Success = 3,
        FailedProcess = 4,
        FailedProcessNext = 5,
        Failed = 6,
        Canceling = 7
    }
}
