#!/bin/sh
# Stand-in for the add-in's installer, handed out by the update feed: it installs nothing; it says
# that it ran and leaves a mark beside itself.
echo "OfficeAddin installer started from $0"
touch "$0.started"
