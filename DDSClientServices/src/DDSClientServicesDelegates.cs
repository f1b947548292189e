using System;

namespace DDSClientServices
{
    /// <summary>
    /// Asks the owner for a server password when a server answers ERROR_SERVER_LOGIN_REQUIRED.
    /// Returns false to stop trying.
    /// </summary>
    public delegate bool ServerLoginRequiredEventHandler(object sender, int iTryCount, string szServerName, long lHashSeed, out string szPassword);

    /// <summary>Raised when a server reports that the client's policy changed remotely.</summary>
    public delegate void RemotePolicyChangeEventHandler(object sender, EventArgs e);
}
