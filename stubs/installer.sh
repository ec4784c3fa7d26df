#!/bin/sh
# Stand-in for the real BrilaLix installer and updater, separate programs that are not in this repository.
# Copied beside the wrapper as BrilaLixInstaller.exe or BrilaLixUpdater.exe: prints the name it was started
# under, then each argument on a line of its own, and exits with STANDIN_EXIT_CODE (0 when unset).
printf '%s\n' "$0" "$@"
exit "${STANDIN_EXIT_CODE:-0}"
