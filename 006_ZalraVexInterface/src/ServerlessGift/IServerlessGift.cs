namespace ServerlessGiftIntegration
{
    /// <summary>
    /// The serverless gift-card service (CommunicationFields' ServerlessGiftUrl and auth token),
    /// which gift transactions run through when the legacy gift server is off.
    /// </summary>
    public interface IServerlessGift
    {
    }
}
