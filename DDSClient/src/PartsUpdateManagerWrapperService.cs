/*
 * Defines the handler signature, a sender plus event arguments, for restart-required
 * notifications.
 */
using System;

namespace DDSClient
{
    public delegate void RestartRequiredEventHandler(object sender, EventArgs e);
}
