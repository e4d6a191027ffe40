#!/bin/bash
# Builds the native stand-ins: libkernel32.so and foundation-native-common.dll (an ELF .so).
set -e
src="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$src}"
mkdir -p "$out"
gcc -shared -fPIC -o "$out/libkernel32.so" "$src/kernel32.c" -ldl
gcc -shared -fPIC -o "$out/foundation-native-common.dll" "$src/foundation-native-common.c"
