#!/usr/bin/env bash
# Builds the solution, then runs the tests inside a network namespace of their own:
# loopback plus a veth pair whose two ends both live in the namespace, with a default route
# over it, so UDP broadcast and DHCP have an interface. No packet leaves the machine.
set -euo pipefail
cd "$(dirname "$0")"
command -v ip >/dev/null && command -v gcc >/dev/null || { apt-get update -qq && apt-get install -y -qq iproute2 gcc; }
dotnet build Brireria.slnx -nologo -v q

ns="brireria-test-$$"
cleanup()
{
    ip netns del "$ns" 2>/dev/null || true
}
trap cleanup EXIT
ip netns add "$ns"
ip -n "$ns" link set lo up
ip -n "$ns" link add brtest0 type veth peer name brtest1
ip -n "$ns" addr add 10.77.0.1/24 dev brtest0
ip -n "$ns" addr add 10.77.0.2/24 dev brtest1
ip -n "$ns" link set brtest0 up
ip -n "$ns" link set brtest1 up
ip -n "$ns" route add default dev brtest0
# Both ends are local addresses: let each accept packets from the other (no martian drop).
ip netns exec "$ns" sh -c 'echo 1 > /proc/sys/net/ipv4/conf/all/accept_local'
ip netns exec "$ns" dotnet test Brireria.slnx --no-build -nologo "$@"
