/*
 * Holds one process-wide flag, initially true, read and set through the static ShowMessages
 * property.
 */
using Android.App;
using Android.Runtime;

namespace Garlezo.Inspections.Device.UI
{
    public class InspectionApplication : Application
    {
        private static bool showMessages = true;

        public static bool ShowMessages
        {
          get { return InspectionApplication.showMessages; }
          set { InspectionApplication.showMessages = value; }
        }
    }
}
