/*
 * Carries the current and proposed image sizes to handlers of a cancelable size change. Cancel
 * starts false, and a handler sets it to true to veto the change.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace FentaZa.Common
{
    /// <summary>
    /// 图片尺寸改变前的可取消事件参数
    /// </summary>
    public class ImageSizeChangingEventArgs : CancelEventArgs
    { //事件类
        private ImageSize m_currentValue;
        private ImageSize m_newValue;

        public ImageSizeChangingEventArgs(ImageSize oldValue, ImageSize newValue)
            : base(false)
        {
            m_currentValue = oldValue;
            m_newValue = newValue;
        }

        public ImageSize CurrentValue
        {
            get
            {
                return m_currentValue;
            }
        }

        public ImageSize NewValue
        {
            get
            {
                return m_newValue;
            }
        }
    }
}
