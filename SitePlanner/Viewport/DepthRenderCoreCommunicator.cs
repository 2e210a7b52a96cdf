using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace SitePlanner.Viewport
{
    /// <summary>
    /// A communicator, which serves as an interface between the DepthRenderCore and the ViewModel
    /// </summary>
    public class DepthRenderCoreCommunicator
    {
        /// <summary>
        /// Gets or sets the core.
        /// </summary>
        public DepthRenderCore Core { get; set; }

        /// <summary>
        /// Gets or sets the mouse click point.
        /// The mouse click point is a point in Window coordinates (from left to right, from top to bottom)
        /// </summary>
        public System.Windows.Point MouseClickPoint
        {
            // With no core attached, reads return defaults and writes are discarded, so the view
            // model can use this before rendering begins.
            get
            {
                if (Core != null)
                    return Core.MouseClickPoint;
                else
                    return new System.Windows.Point();
            }
            set
            {
                if (Core != null)
                    Core.MouseClickPoint = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the core should sample a point in the next frame.
        /// </summary>
        public bool SamplePointNextFrame
        {
            get
            {
                if (Core != null)
                    return Core.SamplePointNextFrame;
                else
                    return false;
            }
            set
            {
                if (Core != null)
                    Core.SamplePointNextFrame = value;
            }
        }

        /// <summary>
        /// Represents a view model, which receives messages from the core.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ndcPoint">A point in NDC.</param>
        public delegate void ReturnNDCPointHandler(object sender, Point4D ndcPoint);

        /// <summary>
        /// Occurs when a new NDC-Point was received.
        /// </summary>
        /// <remarks>
        /// This happens when the SamplePointNextFrame was set to true.
        /// </remarks>
        public event ReturnNDCPointHandler ReturnNDCPoint;

        /// <summary>
        /// Called when [return NDC point].
        /// </summary>
        /// <param name="ndcPoint">The NDC point.</param>
        public void OnReturnNDCPoint(Point4D ndcPoint)
        {
            // A handler may unsubscribe between the null check and the call, since the event field
            // is read twice.
            if (ReturnNDCPoint != null)
                ReturnNDCPoint(this, ndcPoint);
        }
    }
}
