/*
 * Enumerations naming two transaction outcomes and three transaction strategy options.
 */
namespace BradaRa.Common
{
    public enum TransactionStates
    {
        Commit,
        Rollback,
    }
    public enum TransactionStrategies
    {
        Optimist,

        Pessimistic,

        ActiveReadSharedWrite,
    }
}
