/*
 * Pairs a background-worker request type with its argument, such as an album or a media id, so
 * both can travel together as one object.
 */
using System.IO.IsolatedStorage; 
using System.Windows; 
using System.Windows.Threading; 
using Microsoft.Xna.Framework.Media;

namespace DlnaApplication.Model
{           
    internal class XnaBwWorkArg
    {
        public XnaBackgroundWorker.XnaBwWorkType type;
        public object data;

        public XnaBwWorkArg(XnaBackgroundWorker.XnaBwWorkType t,object d)
        {
            this.type = t;
            this.data = d;                                    
        }
    }
}
