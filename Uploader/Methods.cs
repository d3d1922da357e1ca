/*
 * Static helpers for the Uploader's WPF side: one copies same-named JSON values onto a model's
 * writable properties, the other moves a window to the lower right corner of the screen's work
 * area.
 */
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Windows;

namespace Uploader
{
    public class Methods
    {
        #region Static Methods

        public static void convertJObjectToModelClass<T>(ref T model, JObject jObject)
        {
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                JToken token;
                // Properties with no setter, or with no matching JSON key, keep their current
                // values.
                if (property.CanWrite && jObject.TryGetValue(property.Name, out token))
                {
                    property.SetValue(model, token.ToObject(property.PropertyType));
                }
            }
        }

        public static void goToRightBottom(Window window)
        {
            Rect workArea = SystemParameters.WorkArea;

            window.Left = workArea.Right - window.Width;
            window.Top = workArea.Bottom - window.Height;
        }

        #endregion
    }
}
