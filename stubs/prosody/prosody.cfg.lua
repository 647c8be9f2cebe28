-- Stand-in XMPP server for MelneRix's tests and local runs: the real prosody, set up as the
-- client code expects (plain TCP on 127.0.0.1:5222, no TLS, legacy jabber:iq:auth sign-in).
-- Started by stubs/start.sh; data lives under /tmp/melnerix-prosody.

run_as_root = true
daemonize = false
pidfile = "/tmp/melnerix-prosody/prosody.pid"
data_path = "/tmp/melnerix-prosody"
certificates = "/tmp/melnerix-prosody"

interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
component_interfaces = { "127.0.0.1" }
component_ports = { 5347 }
s2s_ports = { }

modules_enabled = {
    "roster"; "saslauth"; "legacyauth"; "disco"; "presence"; "vcard_legacy";
    "ping"; "private"; "offline"; "register";
}
modules_disabled = { "s2s"; "tls"; "posix"; }

allow_registration = false
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_plain"
storage = "internal"

log = { info = "/tmp/melnerix-prosody/prosody.log"; error = "/tmp/melnerix-prosody/prosody.err"; }

VirtualHost "localhost"

-- Facebook chat stand-in: the code tells Facebook JIDs by the "chat.facebook" prefix.
VirtualHost "chat.facebook.test"

-- The dialer's SIP presence server (PresenceServer): its own host, as the presence client signs in as the
-- same user and resource as IM. Reached by name, like the Facebook chat stand-in.
VirtualHost "presence.test"

-- Gateway transports (stand-in component in stubs/, XEP-0114).
Component "msn.localhost" component_secret = "transport"
Component "yahoo.localhost" component_secret = "transport"
Component "gtalk.localhost" component_secret = "transport"
Component "skype.localhost" component_secret = "transport"
Component "aim.localhost" component_secret = "transport"
Component "icq.localhost" component_secret = "transport"
Component "facebook.localhost" component_secret = "transport"
Component "twitter.localhost" component_secret = "transport"
Component "vsip.localhost" component_secret = "transport"
Component "vsip.presence.test" component_secret = "transport"
