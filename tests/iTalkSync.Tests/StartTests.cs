using System.Linq;
using iTalkSync.Clients;
using Xunit;

namespace iTalkSync.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsLookingForPhonesAndListsThePhone()
        {
            using (App app = new App())
            {
                Assert.Equal("Looking for iPhones...", app.On(() => app.Get<System.Windows.Forms.Label>("lookingLabel").Text));
                app.WaitForMode(ClientMode.Mode_ShowServices);
                Assert.Contains("Test iPhone", app.On(() => app.Get<System.Windows.Forms.ListBox>("servicesListBox").Items.Cast<string>().ToArray()));
                Assert.Equal(ClientMode.Mode_FindingServices, app.On(() => { App.Call(app.Form, "RescanButton_Click", app.Form, System.EventArgs.Empty); return app.Form.Mode; }));
                app.WaitForMode(ClientMode.Mode_ShowServices);
                Assert.Contains("Test iPhone", app.On(() => app.Get<System.Windows.Forms.ListBox>("servicesListBox").Items.Cast<string>().ToArray()));
            }
        }
    }
}
