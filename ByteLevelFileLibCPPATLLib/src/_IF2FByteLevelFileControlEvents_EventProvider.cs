/*
 * Wraps a COM object's connection-point container to find the connection point for one events
 * interface, whose GUID is built from a byte array, and keeps a list for event sink helpers. The
 * constructor only stores the container, Init does the lookup, and Dispose calls
 * ReleaseConnectionPoint before suppressing finalization.
 */
namespace ByteLevelFileLibCPPATLLib {
    internal sealed partial class _IF2FByteLevelFileControlEvents_EventProvider : _IF2FByteLevelFileControlEvents_Event, System.IDisposable {
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Created in Init, so it stays null until Init runs.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint = null;
            System.Guid eventsInterfaceId;
            byte[] guidBytes = new byte[16];
            guidBytes[0] = 58;
            guidBytes[1] = 32;
            guidBytes[2] = 34;
            guidBytes[3] = 74;
            guidBytes[4] = 109;
            guidBytes[5] = 239;
            guidBytes[6] = 176;
            guidBytes[7] = 78;
            guidBytes[8] = 181;
            guidBytes[9] = 238;
            guidBytes[10] = 101;
            guidBytes[11] = 198;
            guidBytes[12] = 224;
            guidBytes[13] = 92;
            guidBytes[14] = 202;
            guidBytes[15] = 167;
            eventsInterfaceId = new System.Guid(guidBytes);
            // An exception here leaves m_ConnectionPoint and the helper list unset.
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsInterfaceId, out connectionPoint);
            m_ConnectionPoint = connectionPoint;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        public _IF2FByteLevelFileControlEvents_EventProvider(object connectionPointContainer) {
            // The cast throws InvalidCastException for an object without this interface; null
            // passes and only fails once Init calls FindConnectionPoint.
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)connectionPointContainer;
        }
        public void Dispose() {
            ReleaseConnectionPoint();
            System.GC.SuppressFinalize(this);
        }
    }
}
