/*
 * Four states a job can report: loading, network error, retry, normal.
 */
namespace SOLLEVO.UIStandard
{
    public enum JobState
    {
        Loading,
        NetError,
        Retry,
        Normal
    }
}
