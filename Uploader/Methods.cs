using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Windows;

namespace Uploader
{
    public class Methods
    {
        #region Static Methods

        public static void convertModelClassToJObject<T>(ref T model, JObject jObject)
        {
            object boxedModel = model;

            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                JToken token;
                if (property.CanWrite && jObject.TryGetValue(property.Name, out token))
                {
                    property.SetValue(boxedModel, token.ToObject(property.PropertyType));
                }
            }

            model = (T)boxedModel;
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
