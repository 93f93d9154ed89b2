using System.Drawing;
using System.Linq;
using System.Windows.Forms;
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
                // Windows draws the focus of an owner-drawn list box that has no item with index -1.
                app.On(() =>
                {
                    using (Graphics graphics = app.Form.CreateGraphics())
                    {
                        App.Call(app.Form, "ServicesListBox_DrawItem", app.Form, new DrawItemEventArgs(graphics, app.Form.Font, new Rectangle(0, 0, 420, 38), -1, DrawItemState.Focus));
                    }
                });
            }
        }
    }
}
