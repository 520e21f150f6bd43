/*
 * Defines two enums: InnerCode with explicit values 0 to 3, and SubscriptionSendStatus with
 * implicit values from Success = 0 to InterfaceDisable = 9.
 */
namespace SolroBex.Common.HTTP.Enums
{
    public enum InnerCode
    {
        AlreadyDone = 0,
        InvalidData = 1,
        RetryTest = 2,
        AuthenticationTest = 3
    }

    public enum SubscriptionSendStatus
    {
        Success,
        Accepted,
        NoInternetConnection,
        ServerException,
        ServerConflictException,
        SecurityStorageException,
        AlreadyConnected,
        CanNotPerformAction,
        SaveInDatabaseError,
        InterfaceDisable
    }
}
