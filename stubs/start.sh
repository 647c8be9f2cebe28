#!/bin/bash
# Starts the servers MelneRix's tests and local runs talk to, all on 127.0.0.1:
# prosody (the XMPP server, config in stubs/prosody) with the test accounts, and the stand-ins in stubs/.
# Safe to run again: what already listens is left running.
set -e
cd "$(dirname "$0")"
STUBS="$(pwd)"
RUN=/tmp/melnerix-prosody
mkdir -p "$RUN"

listening() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
wait_port() { for i in $(seq 1 120); do listening "$1" && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }

# prosody
if ! listening 5222; then
    nohup prosody --config "$STUBS/prosody/prosody.cfg.lua" > "$RUN/stdout" 2>&1 &
    wait_port 5222
fi
PCTL="prosodyctl --config $STUBS/prosody/prosody.cfg.lua"
for user in alice bob carol dave erin frank grace heidi ivan judy kate liam mike nina oscar peggy quinn rose; do $PCTL register $user localhost secret; done
# the program signs in to IM and to the SIP presence server with the registered number
# (stubs/WebServices/accounts.json), its leading zeros trimmed as the login screen trims them
for user in 14155550101 14155550102 442075550103 14155550106 442075550107; do
    $PCTL register $user localhost secret
    $PCTL register $user presence.test secret
done
for user in fbalice fbbob; do $PCTL register $user chat.facebook.test secret; done

# the vendor's web services stand-in (stubs/WebServices) on 127.0.0.1:8088
if ! listening 8088; then
    dotnet build "$STUBS/WebServices" -c Release -o "$RUN/WebServices" -v q -nologo > "$RUN/webservices-build.log" 2>&1 || { cat "$RUN/webservices-build.log"; exit 1; }
    nohup dotnet "$RUN/WebServices/WebServices.dll" 8088 > "$RUN/webservices.log" 2>&1 &
    wait_port 8088
fi

# gateway transports stand-in (stubs/Transport), a prosody component on 127.0.0.1:5347
TRANSPORT_PID="$RUN/transport.pid"
if ! { [ -f "$TRANSPORT_PID" ] && kill -0 "$(cat "$TRANSPORT_PID")" 2>/dev/null; }; then
    dotnet build "$STUBS/Transport/Transport.csproj" -c Release -nologo -v q > "$RUN/transport-build.log" 2>&1 || { cat "$RUN/transport-build.log" >&2; exit 1; }
    rm -f "$RUN/transport.ready"
    nohup dotnet "$STUBS/Transport/bin/Release/net10.0/Transport.dll" "$RUN/transport.ready" > "$RUN/transport.log" 2>&1 &
    echo $! > "$TRANSPORT_PID"
fi
for i in $(seq 1 120); do [ -f "$RUN/transport.ready" ] && break; sleep 0.5; done
[ -f "$RUN/transport.ready" ] || { echo "transport stand-in did not connect (see $RUN/transport.log)" >&2; exit 1; }
