using Xamarin.Forms;

namespace JalraTo.Controls
{
    /// <summary>
    /// The editor of the long written texts, such as an assessment's written evidence.
    /// </summary>
    public class CustomEditor : Editor
    {
    }
}
