// Stand-in for the CefSharp.Wpf package (ChromiumWebBrowser), which no registry here serves.
// Chromium is not rebuilt: this control "loads" a page by an HTTP GET of Address off the UI thread,
// once it is shown and whenever Address changes, and hands the response body on as the message the
// page would post to the client (JavascriptMessageReceived). A failed GET raises nothing.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public class JavascriptMessageReceivedEventArgs : EventArgs
    {
        public JavascriptMessageReceivedEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; private set; }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        private string address;
        private bool shown = false;

        public event EventHandler<JavascriptMessageReceivedEventArgs> JavascriptMessageReceived;

        public ChromiumWebBrowser(string address)
        {
            this.address = address;
            Loaded += (sender, e) =>
            {
                if (shown) return;
                shown = true;
                Load(this.address);
            };
        }

        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                if (shown) Load(value);
            }
        }

        private void Load(string url)
        {
            Task.Run(() =>
            {
                string body;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        body = client.DownloadString(url);
                    }
                }
                catch (Exception)
                {
                    return;
                }
                JavascriptMessageReceived?.Invoke(this, new JavascriptMessageReceivedEventArgs(body));
            });
        }
    }
}
