#!/bin/sh
# Stand-in payload of the sample package demo-app 1.1.0: marks that it was started.
echo started > "$(dirname "$0")/started.txt"
