-- Configuration template of Debian's prosody as the local XMPP server for runs and tests.
-- servers.sh writes it to $XMPP_RUN/prosody.cfg.lua with @BASE@ replaced (default /tmp/xmpp-run).
local base = "@BASE@"
pidfile = base .. "/prosody.pid"
data_path = base .. "/data"
certificates = base .. "/certs"
run_as_root = true
admins = { }
plugin_paths = { }
interfaces = { "127.0.0.1" }
c2s_ports = { @PORT@ }
s2s_ports = { }; component_ports = { }; http_ports = { }; https_ports = { }; c2s_direct_tls_ports = { }; s2s_direct_tls_ports = { }
modules_enabled = { "roster"; "saslauth"; "disco"; "private"; "vcard"; "carbons"; "ping"; "presence" }
modules_disabled = { "s2s"; "tls" }
c2s_require_encryption = false
s2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_plain"
storage = "internal"
log = { info = base .. "/prosody.log" }

VirtualHost "xmpp.messaging.example"
VirtualHost "servidor.example"
Component "conference.servidor.example" "muc"
	muc_room_locking = false
