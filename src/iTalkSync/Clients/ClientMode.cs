/*
 * Client modes numbered from zero, starting with Mode_Changing.
 */
namespace iTalkSync.Clients
{
    public enum ClientMode
    {
        Mode_Changing = 0,
        Mode_FindingServices,
        Mode_ShowServices,
        Mode_Connecting,
        Mode_ShowRecordings
    }
}
