/// <summary>
/// Progress callbacks for an item upload: a percentage while processing, then either a failure or a
/// success carrying a file id.
/// </summary>
public interface ISteamworkshopItemUpdate
{
    void UploadProcessing(int percentage);

    void UploadFailure();

    void UploadSuccessful(string fileId);
}
