using System.Reflection;
using System.Windows.Controls;

namespace ObvoTia.wpf.UI.Core
{
    public static class BrowserHelper
    {
        /// <summary>
        /// Sets the browser's ActiveX Silent, so that script errors show no dialog when hide is true.
        /// </summary>
        public static void SetSilent(WebBrowser browser, bool hide)
        {
            // The private ActiveX field is reached by reflection; when the field is missing or not
            // yet made, nothing changes.
            FieldInfo field = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            object activeX = field == null ? null : field.GetValue(browser);
            if (activeX != null)
            {
                activeX.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, activeX, new object[] { hide });
            }
        }
    }
}
