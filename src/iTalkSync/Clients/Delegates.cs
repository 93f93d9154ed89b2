/*
 * Signature for a handler that receives the ClientMode to switch to.
 */
namespace iTalkSync.Clients
{
    public delegate void ChangeModeDelegate(ClientMode newmode);
}
