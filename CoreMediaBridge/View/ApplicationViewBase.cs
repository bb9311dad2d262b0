/*
 * Gives user controls and forms a GetController<T> helper that resolves T from ioc.RootContainer.
 */
using System.Windows.Forms;

namespace CoreMediaBridge.View
{
    public class BaseView : UserControl
    {
        protected T GetController<T>() where T : class
        {
            return ioc.RootContainer.Resolve<T>();
        }
    }

    public class BaseForm : Form
    {
        protected T GetController<T>() where T : class
        {
            return ioc.RootContainer.Resolve<T>();
        }
    }
}
