#!/usr/bin/env bash
# Builds the solution, then runs the tests inside a network namespace of their own,
# so that no broadcast or multicast of theirs leaves this machine (run as root).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet restore Parametrics.sln
dotnet build Parametrics.sln --no-restore
# Mono takes an interface as Up from its operstate in /sys, and lo's is "unknown": sysfs is mounted
# anew for this namespace, and a veth pair gives MDNSAddress an interface that is Up to send on.
unshare -n -m sh -ec '
  mount -t sysfs sysfs /sys
  ip link set lo up
  ip link set lo multicast on
  ip route add 224.0.0.0/4 dev lo
  ip link add pm0 type veth peer name pm1
  ip addr add 10.233.0.1/24 dev pm0
  ip link set pm0 up
  ip link set pm1 up
  PARAMETRICS_BROADCAST_ADDR=127.0.0.1 dotnet test tests/Parametrics.Tests --no-build "$@"' sh "$@"
