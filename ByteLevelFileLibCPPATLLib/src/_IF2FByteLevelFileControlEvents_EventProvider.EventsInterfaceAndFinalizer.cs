namespace ByteLevelFileLibCPPATLLib {
    /// <summary>The events interface of F2FByteLevelFileControl that the event provider implements; the component raises no events its callers use.</summary>
    public interface _IF2FByteLevelFileControlEvents_Event {
    }
    internal sealed partial class _IF2FByteLevelFileControlEvents_EventProvider {
        ~_IF2FByteLevelFileControlEvents_EventProvider() {
            ReleaseConnectionPoint();
        }
        /// <summary>What the type library importer's Finalize does: drops the sinks and the connection point.</summary>
        private void ReleaseConnectionPoint() {
            lock (this) {
                m_aEventSinkHelpers = null;
                m_ConnectionPoint = null;
            }
        }
    }
}
