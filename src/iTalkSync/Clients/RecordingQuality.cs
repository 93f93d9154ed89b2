/*
 * Three quality levels with explicit values 0 to 2, Good through Best.
 */
namespace iTalkSync.Clients
{
    public enum RecordingQuality
    {
        Good = 0,
        Better=1,
        Best=2
    }
}
