using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop; 

namespace BradaRa.Client.ViewModels.Core
{
    /// <summary>
    /// Classe permettant la gestion d'ouverture de certaine popup depuis les MVVM.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window 
    {
        #region Champs privés...
        /// <summary>
        /// Handle of a native window, exposed through IWin32Window so a WPF window can be passed as
        /// owner to Windows Forms dialogs.
        /// </summary>
        private IntPtr _hwnd;       //Contient le handle bindé sur une window.
        #endregion

        #region Propriétés d'interfaces...
        /// <summary>
        /// Obtient le handle sur la window en cours.
        /// </summary>
        public IntPtr Handle
        { get { return _hwnd; } }
        #endregion

        #region Constructeur...
        /// <summary>
        /// Constructeur de la classe <see cref="WindowWrapper"/>.
        /// </summary>
        /// <param name="handle">Le handle de la window principale</param>
        public WindowWrapper(IntPtr handle) 
        {
            _hwnd = handle;
        }

        /// <summary>
        /// Constructeur de la classe <see cref="WindowWrapper"/>.
        /// </summary>
        /// <param name="window">La window à lié.</param>
        public WindowWrapper(Window window)
        {
            // WindowInteropHelper returns IntPtr.Zero while the window has no native handle yet,
            // for example before it is shown, so wrap only windows already shown.
            _hwnd = new WindowInteropHelper(window).Handle;
        }
        #endregion
    }
}
