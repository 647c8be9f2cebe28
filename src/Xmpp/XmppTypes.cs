/*
 * Shared XMPP vocabulary: enums for the SASL mechanism in use, challenge steps, connection state,
 * gateways, presence status, file-transfer direction and status and services, plus the IXmppClient
 * contract.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using IxleLio.Common;
using NLog;

namespace Xmpp
{
    public enum AuthMechanism
    {
        PLAIN,
        DIGEST_MD5
    }

    public enum ChallengeStep
    {
        Step1,
        Step2,
        Step3
    }

    public enum ConnectionState
    {
        None,
        Connecting,
        Connected,
        Disconnected,
        ConnectionSocketError,
        ConnectionError
    }

    public enum GatewayType
    {
        None,
        WindowsLive,
        Yahoo,
        Google,
        Skype,
        Icq,
        AIM,
        Twitter,
        VSip,
        Facebook,
        WebDialer
    }
    /// <summary>
    /// Internal contract for clients: open the connection, authenticate, write raw packet text, and
    /// map a GatewayType to its gateway name.
    /// </summary>
    interface IXmppClient
    {
        void Connect();
        void Authenticate();
        void RawWrite(String RawPacket);

        String GetGatewayName(GatewayType gateway);
    
    }

    public enum Status
    {
        Online,
        Offline,
        Busy,
        Away,
        None
    }

    public enum TransferDirection
    {
        Incoming,
        Outgoing
    }

    public enum TransferStatus
    {
        AwaitingAcknowledgement,
        Started,
        Finished,
        Declined
    }

    public enum XmppServices
    {
        Jabber,
        Live,
        Yahoo,
        Google,
        Skype,
        VSip,
        Facebook
    }
}
