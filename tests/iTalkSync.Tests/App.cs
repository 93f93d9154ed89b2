using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace iTalkSync.Tests
{
    /// <summary>
    /// Runs Form1 on a UI thread of its own, as Program.Main does, inside the machine that the test command
    /// starts (the phone stand-in "Test iPhone" and the update server are on it), and lets a test drive it.
    /// </summary>
    public sealed class App : IDisposable
    {
        public Form1 Form;
        private Thread _thread;

        public App()
        {
            ManualResetEvent created = new ManualResetEvent(false);
            _thread = new Thread(delegate()
            {
                Form = new Form1();
                created.Set();
                Application.Run(Form);
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            Assert.True(created.WaitOne(30000), "Form1 did not start");
        }

        public void On(Action action)
        {
            Form.Invoke(action);
        }

        public T On<T>(Func<T> func)
        {
            return (T)Form.Invoke(func);
        }

        /// <summary>Reads a private field of Form1 (a control, the client...).</summary>
        public T Get<T>(string field)
        {
            return (T)Field(Form, field);
        }

        /// <summary>Calls a private handler of Form1 on its UI thread, as its event would.</summary>
        public void Click(string handler)
        {
            On(() => Call(Form, handler, Form, EventArgs.Empty));
        }

        public void WaitForMode(iTalkSync.Clients.ClientMode mode, int seconds = 30)
        {
            Assert.True(Until(() => Form.Mode == mode, seconds), "mode stayed " + Form.Mode + ", not " + mode);
        }

        public bool Exited
        {
            get { return !_thread.IsAlive; }
        }

        /// <summary>Closes the window as the user does and waits until the program has closed it.</summary>
        public void Dispose()
        {
            try
            {
                if (_thread.IsAlive)
                {
                    On(() => Form.Close());
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            _thread.Join(30000);
        }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public
                | BindingFlags.FlattenHierarchy).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return method.Invoke(target, args);
        }

        public static bool Until(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>Waits for an open window (a dialog, a message box) whose title or type name matches.</summary>
        public static Form WaitForWindow(string titleOrType, int seconds = 30)
        {
            Form found = null;
            Until(delegate
            {
                try
                {
                    found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == titleOrType || f.GetType().Name == titleOrType);
                }
                catch (InvalidOperationException)
                {
                }
                return found != null;
            }, seconds);
            Assert.True(found != null, "no window " + titleOrType);
            return found;
        }

        /// <summary>Answers a dialog as its button would.</summary>
        public static void Answer(Form dialog, DialogResult result)
        {
            dialog.Invoke((Action)(() => dialog.DialogResult = result));
        }
    }
}
