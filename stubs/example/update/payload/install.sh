#!/bin/sh
# The example update's installer: leaves a mark beside itself and succeeds.
date > "$(dirname "$0")/installed.txt"
echo "Example update 1.0.0.1 installed"
