using System.Windows.Forms;

namespace Gipmis.Client.Controls
{
    /// <summary>
    /// The client's styled button, with the properties its designer files set.
    /// </summary>
    public class ButtonXP : Button
    {
        public enum Schemes
        {
            Blue
        }

        public bool DefaultScheme { get; set; }

        public string Hint { get; set; }

        public Schemes Scheme { get; set; }
    }
}
