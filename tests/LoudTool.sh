#!/bin/sh
# Test stand-in for an update tool that writes more than a pipe holds (about 64 KB) before it
# exits with 1, the code CheckVersion counts as success.
yes "writing block" | head -n 20000
exit 1
