#!/bin/sh
# Stand-in for the device maker's update tool, the program that device_module names in
# Files/DeviceUpdate.ini; the real flasher can't be had here. It takes the arguments as
# MainWindow builds them: /update device_path=P extra=E device=D. Its device is a file:
# it exits with 1, the code CheckVersion counts as success, when P names an existing file,
# and with 2 when it doesn't.
device_path=""
for arg in "$@"; do
    case "$arg" in
        device_path=*) device_path="${arg#device_path=}" ;;
    esac
done
if [ "$1" = "/update" ] && [ -f "$device_path" ]; then
    exit 1
fi
exit 2
