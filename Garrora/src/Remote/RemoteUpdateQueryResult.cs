/*
 * Answers an update query: availability, offered version string, SHA hash string and package Guid.
 */
using Core;
using System;

namespace Garrora.Remote
{
    public class RemoteUpdateQueryResult
    {
        public bool Available { get; set; }
        public string ShaHash { get; set; }
        public string AvailableVersion { get; set; }
        public Guid PackageGuid { get; set; }
    }
}
