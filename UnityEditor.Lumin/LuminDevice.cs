/*
 * Device stub for the Lumin platform: starting remote or player-connection support throws
 * NotSupportedException, and stopping player-connection support does nothing.
 */
using System;
using UnityEditor.Modules;

using UnityEngine;

namespace UnityEditor.Lumin
{
    class LuminDevice : IDevice
    {
        public RemoteAddress StartRemoteSupport() { throw new NotSupportedException(); }
        public void StopRemoteSupport() { throw new NotSupportedException(); }
        public RemoteAddress StartPlayerConnectionSupport() { throw new NotSupportedException(); }
        public void StopPlayerConnectionSupport() { }
    }
}
