#!/usr/bin/env bash
# Runs the Discovery Tool against stand-in cameras (stubs/Camera) inside two network namespaces, so
# nothing it multicasts, broadcasts or scans leaves them: dt-tool (the program, 10.77.0.1/24) and
# dt-cam (the cameras, each on its own macvlan interface and address, 10.77.0.11-13/24), joined by
# a veth pair. Needs root, iproute2, the .NET SDK, mono and xvfb-run.
#
#   stubs/netns.sh up                 make the namespaces
#   stubs/netns.sh down               stop what runs in them and remove them
#   stubs/netns.sh cameras ARGS...    play cameras in dt-cam (foreground; ARGS as for Camera.dll,
#                                     e.g. --camera ip=10.77.0.21 kind=onvif); "stop" on stdin ends them
#   stubs/netns.sh state IP           print a camera's state (GET /_stub/state, from dt-tool)
#   stubs/netns.sh start              up + three cameras + the program (Xvfb, or $DISPLAY when it is a
#                                     local display), then cleans up when the program exits
# The namespace names come from DT_TOOL_NS and DT_CAM_NS (default dt-tool, dt-cam), so runs can go side by side.
set -euo pipefail

ROOT=$(cd "$(dirname "$0")/.." && pwd)
# The stand-ins of the Windows commands the program runs (netsh, arp.exe, xdg-open) come first on PATH.
export PATH="$ROOT/stubs/windows/commands:$PATH"
TOOL_NS=${DT_TOOL_NS:-dt-tool}
CAM_NS=${DT_CAM_NS:-dt-cam}
TOOL_IF=dt-veth-t
CAM_IF=dt-veth-c
CAMERA_DLL=${CAMERA_DLL:-$ROOT/stubs/Camera/bin/Debug/net10.0/Camera.dll}
TOOL_EXE=${TOOL_EXE:-$ROOT/DiscoveryTool/bin/Debug/net48/DiscoveryTool.exe}
CAM_PID=

exists() { ip netns list | awk '{print $1}' | grep -qxF "$1"; }

up() {
    if exists $TOOL_NS && exists $CAM_NS; then return 0; fi
    down
    ip netns add $TOOL_NS
    ip netns add $CAM_NS
    # IPv6 on (cameras with ipv6=1 serve their link-local address), link-local addresses usable at once (no DAD wait).
    for ns in $TOOL_NS $CAM_NS; do
        ip netns exec $ns sysctl -qw net.ipv6.conf.all.disable_ipv6=0 net.ipv6.conf.default.disable_ipv6=0 net.ipv6.conf.default.accept_dad=0 2>/dev/null || true
    done
    ip link add $TOOL_IF netns $TOOL_NS type veth peer name $CAM_IF netns $CAM_NS
    ip -n $TOOL_NS link set lo up
    ip -n $CAM_NS link set lo up
    ip -n $TOOL_NS addr add 10.77.0.1/24 dev $TOOL_IF
    ip -n $CAM_NS addr add 10.77.0.2/24 dev $CAM_IF
    ip -n $TOOL_NS link set $TOOL_IF up
    ip -n $CAM_NS link set $CAM_IF up
    ip -n $TOOL_NS route add 224.0.0.0/4 dev $TOOL_IF
    ip -n $CAM_NS route add 224.0.0.0/4 dev $CAM_IF
    # A gateway inside the pair: dt-cam forwards nothing, so nothing leaves the two namespaces.
    ip -n $TOOL_NS route add default via 10.77.0.2
    # IPv6: every address (a camera's link-local or manual one) is on the link.
    ip -n $TOOL_NS -6 route add default dev $TOOL_IF 2>/dev/null || true
    # Each camera answers ARP only on its own interface (its own MAC); no reverse-path drops.
    ip netns exec $CAM_NS sysctl -qw net.ipv4.ip_forward=0 net.ipv4.conf.all.arp_ignore=1 net.ipv4.conf.all.arp_announce=2 \
        net.ipv4.conf.all.rp_filter=0 net.ipv4.conf.default.rp_filter=0
}

down() {
    local ns pid
    for ns in $TOOL_NS $CAM_NS; do
        if exists $ns; then
            for pid in $(ip netns pids $ns); do kill "$pid" 2>/dev/null || true; done
        fi
    done
    sleep 0.5
    for ns in $TOOL_NS $CAM_NS; do
        if exists $ns; then
            for pid in $(ip netns pids $ns); do kill -9 "$pid" 2>/dev/null || true; done
            ip netns del $ns
        fi
    done
}

camera_dll() {
    if [ ! -f "$CAMERA_DLL" ]; then
        dotnet build "$ROOT/stubs/Camera/Camera.csproj" -c Debug -nologo -v q >&2
    fi
}

cameras() {
    up
    camera_dll
    exec ip netns exec $CAM_NS dotnet "$CAMERA_DLL" "$@"
}

state() {
    ip netns exec $TOOL_NS curl -s --max-time 5 "http://$1/_stub/state"
}

start() {
    [ -f "$TOOL_EXE" ] || { echo "build the program first: dotnet build (missing $TOOL_EXE)" >&2; exit 1; }
    up
    camera_dll
    LOG=$(mktemp)
    trap 'kill $CAM_PID 2>/dev/null; wait $CAM_PID 2>/dev/null; down; rm -f "$LOG"' EXIT
    trap 'exit 130' INT TERM
    ip netns exec $CAM_NS dotnet "$CAMERA_DLL" \
        --camera ip=10.77.0.11/24 kind=onvif name="Lobby" model=IPC-2000 ptz=1 gateway=10.77.0.2 \
        --camera ip=10.77.0.12/24 kind=onvif name="Car Park" model=IPC-3000 auth=basic gateway=10.77.0.2 \
        --camera ip=10.77.0.13/24 kind=cgi name="Stairs" model=CGI-1000 gateway=10.77.0.2 \
        < /dev/null > "$LOG" 2>&1 &
    CAM_PID=$!
    for _ in $(seq 1 60); do
        grep -q "ALL READY" "$LOG" && break
        kill -0 $CAM_PID 2>/dev/null || { cat "$LOG" >&2; exit 1; }
        sleep 0.5
    done
    grep -q "ALL READY" "$LOG" || { cat "$LOG" >&2; echo "cameras did not start" >&2; exit 1; }
    grep READY "$LOG"
    cd "$(dirname "$TOOL_EXE")"
    if [[ "${DISPLAY:-}" == :* ]]; then
        ip netns exec $TOOL_NS env DISPLAY="$DISPLAY" mono "$TOOL_EXE"
    else
        ip netns exec $TOOL_NS xvfb-run -a mono "$TOOL_EXE"
    fi
}

case "${1:-}" in
    up) up ;;
    down) down ;;
    cameras) shift; cameras "$@" ;;
    state) state "$2" ;;
    start) start ;;
    *) sed -n '2,14p' "$0" >&2; exit 2 ;;
esac
