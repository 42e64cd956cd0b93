using System; 
using System.Windows; 
using System.Windows.Media; 

using ComponentModel = System.ComponentModel;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{ 
    /// <summary>
    /// Defines a windows workspace. 
    /// A actual modal/non-modal window system-based window instance provider must implement this interface.
    /// </summary>
    /// <product>S+ ALL</product>
    public interface IWindow
    { 
        /// <summary>
        /// Occurs when the container is closed.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Occurs when the container is closing and enables a guard routine to cancel a close action.
        /// </summary>
        event ComponentModel.CancelEventHandler Closing;

        /// <summary>
        /// Occurs when the window associated with this container get focus.
        /// </summary>
        event EventHandler Activated;

        /// <summary>
        /// Occurs when the window associated with this container focus was removed.
        /// </summary>
        event EventHandler Deactivated;

        /// <summary>
        /// Gets a value indicating whether the window associated with this container is in an active state.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        bool IsActive { get; }


        // ***********************************************************************
        /// <summary>
        /// Gets or sets the content = command panes.
        /// </summary>
        /// <value>The content.</value>
        object Content { get; set; }



        // ***********************************************************************
        /// <summary>
        /// Gets or sets The Window that owns this container.
        /// </summary>
        /// <value>The owner.</value>
        DependencyObject Owner { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Gets the window that is bound to this container.
        /// </summary>
        /// <value>The wrapped object.</value>
        DependencyObject WrappedObject { get; }

        // ***********************************************************************
        /// <summary>
        /// Gets or sets Style applied to the Window associated with this container
        /// </summary>
        /// <value>The style.</value>
        Style Style { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Gets or sets SizeToContent of the window associated with this container
        /// </summary>
        /// <value>The size to content.</value>
        SizeToContent SizeToContent { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Gets or sets ResizeMode of the window associated with this container
        /// </summary>
        /// <value>The size of the resize mode.</value>
        ResizeMode ResizeMode { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Gets or sets WindowStartUpLocation of the window associated with this container
        /// </summary>
        /// <value>The window startup location.</value>
        WindowStartupLocation WindowStartupLocation { get; set; }


        // ***********************************************************************
        /// <summary>
        /// Gets or sets the current bound location of the window associated with this container
        /// </summary>
        /// <value>The location.</value>
        Point Location { get; set; }

        /// <summary>
        /// Shows the window associated with this container.
        /// </summary>
        void Show();

        // ***********************************************************************
        /// <summary>
        /// Shows the window as a modal.
        /// </summary>
        /// <returns>System.Nullable&lt;System.Boolean&gt;.</returns>
        bool? ShowDialog();


        /// <summary>
        /// Close the window associated with this container.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets or sets the  Title of the window associated with this container.
        /// </summary>
        /// <value>The title.</value>
        string Title { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Allow the window associated with this container to be moved by dragging.
        /// </summary>
        void DragMove();

        /// <summary>
        /// Gets Top position of the window associated with this container.
        /// </summary>
        /// <value>The top.</value>
        double Top { get; set; }

        /// <summary>
        /// Gets Left position of the window associated with this container.
        /// </summary>
        /// <value>The left.</value>
        double Left { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Occurs when the window associated with this container has finished source initializing.
        /// </summary>
        event EventHandler SourceInitialized;

        // ***********************************************************************
        /// <summary>
        /// Occurs when the window associated with this container has it content rendered. The assigned add dialog event handler is invoked just before this event occurs.
        /// </summary>
        event EventHandler ContentRendered;

        // ***********************************************************************
        /// <summary>
        /// Activates the window associated with this container.
        /// </summary>
        void Activate();

        // ***********************************************************************
        /// <summary>
        /// Gets or sets the state of the window.
        /// </summary>
        /// <value>The state of the window.</value>
        WindowState WindowState { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Gets or sets the icon for this container window.
        /// </summary>
        /// <value>The icon.</value>
        ImageSource Icon { get; set; }

        /// <summary>
        /// Gets Width of the window associated with this container.
        /// </summary>
        /// <value>The width.</value>
        double Width { get; set; }

        /// <summary>
        /// Gets Height of the window associated with this container.
        /// </summary>
        /// <value>The height.</value>
        double Height { get; set; }

        // ***********************************************************************
        /// <summary>
        /// Gets the restore bounds of the window associated with this container.
        /// </summary>
        /// <value>The restore bounds.</value>
        Rect RestoreBounds { get; }

        // ***********************************************************************
        /// <summary>
        /// Hides the window associated with this container
        /// </summary>
        void Hide();


        /// <summary>
        /// Binds the window title to the property at the given path on the source object. The title
        /// then follows that property, so a value set later through Title can be replaced by the
        /// binding.
        /// </summary>
        void SetTitleBinding(object source, string path);

        /// <summary>
        /// Binds the window icon to the property at the given path on the source object. The icon
        /// follows that property in the same way the title binding does.
        /// </summary>
        void SetIconBinding(object source, string path);


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IWindow" /> is topmost.
        /// </summary>
        /// <value><c>true</c> if topmost; otherwise, <c>false</c>.</value>
        /// <product>S+ ALL</product>
        bool Topmost { get; set; }


        /// <summary>
        /// Raised when the window moves. Code that saves Top, Left or Location should listen here,
        /// because dragging changes position without going through the setters.
        /// </summary>
        event EventHandler LocationChanged;
        /// <summary>
        /// Raised when WindowState changes, for example when the window is minimised or maximised.
        /// RestoreBounds keeps the normal-state size while the window is maximised, so code that
        /// saves the layout should read it here.
        /// </summary>
        event EventHandler StateChanged;
        /// <summary>
        /// Raised when the rendered size changes. The event carries WPF SizeChangedEventArgs, so a
        /// handler can read the previous and new sizes without keeping its own copy of Width and
        /// Height.
        /// </summary>
        event SizeChangedEventHandler SizeChanged;
    } 
} 
