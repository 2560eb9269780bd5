#!/bin/bash
# Stand-ins for the network peers the code names (shared/MONO.md "Network peers named by the code"),
# all on 127.0.0.1:
#  - update server http://updates.example (FtpWebUpdater.cs:16, HttpConnection): a plain HTTP file
#    server (python3 -m http.server) on port 80 over UPDATE_ROOT; it serves whatever that folder holds
#    (the code asks for /MUpdates/<X>_updateInfo.txt and the archives those files name). Beside it, it
#    serves the update installer stand-in (stubs/UpdateInstaller, built as bin/UpdateInstallerv2.exe) as
#    MUpdates/UpdateInstallerv2_updateInfo.txt and .zip, which the update check installs by itself.
#  - plugin update FTP server updates.example (PluginsUpdate.cs:71): ftp_server.py (Debian python3-pyftpdlib)
#    on port 21, user FTP_USER with the password the code uses, home FTP_ROOT with an Updates/ subfolder;
#    active and passive mode.
#  - support mail server smtp.helpdesk.example (Utilities.cs:1673): smtp_sink.py (Debian python3-aiosmtpd)
#    on port 25, keeping each message as a .eml file in MAIL_DIR.
# The host names reach 127.0.0.1 through one /etc/hosts entry added here once; the code names no IP.
#
# Usage: start.sh [start|stop] [--update-root DIR] [--ftp-root DIR] [--mail-dir DIR] [--run-dir DIR]
# The same folders can be given as environment variables UPDATE_ROOT, FTP_ROOT, MAIL_DIR, RUN_DIR;
# defaults are under STUB_SERVERS_DIR (default /tmp/stub-servers). Pid and log files go to RUN_DIR;
# "stop" ends the servers whose pids are recorded there.
set -e

MODE=start
case "$1" in start|stop) MODE=$1; shift ;; esac
while [ $# -gt 0 ]; do
	case "$1" in
		--update-root) UPDATE_ROOT=$2; shift 2 ;;
		--ftp-root) FTP_ROOT=$2; shift 2 ;;
		--mail-dir) MAIL_DIR=$2; shift 2 ;;
		--run-dir) RUN_DIR=$2; shift 2 ;;
		*) echo "start.sh: unknown argument $1" >&2; exit 2 ;;
	esac
done

STUB_SERVERS_DIR=${STUB_SERVERS_DIR:-/tmp/stub-servers}
UPDATE_ROOT=${UPDATE_ROOT:-$STUB_SERVERS_DIR/update}
FTP_ROOT=${FTP_ROOT:-$STUB_SERVERS_DIR/ftp}
MAIL_DIR=${MAIL_DIR:-$STUB_SERVERS_DIR/mail}
RUN_DIR=${RUN_DIR:-$STUB_SERVERS_DIR/run}
HERE=$(cd "$(dirname "$0")" && pwd)
# Debian's python3, which holds python3-pyftpdlib and python3-aiosmtpd.
PY=/usr/bin/python3

HOST_NAMES="updates.example smtp.helpdesk.example"
FTP_USER=FTP_USER
FTP_PASSWORD=FTP_PASSWORD

stop_servers() {
	local f pid
	for f in "$RUN_DIR"/http.pid "$RUN_DIR"/ftp.pid "$RUN_DIR"/smtp.pid; do
		[ -f "$f" ] || continue
		pid=$(cat "$f")
		if kill -0 "$pid" 2>/dev/null; then
			kill "$pid"
			for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
		fi
		rm -f "$f"
	done
}

port_open() {
	(exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

wait_port() {
	local port=$1 pid=$2
	for _ in $(seq 100); do
		port_open "$port" && return 0
		kill -0 "$pid" 2>/dev/null || break
		sleep 0.1
	done
	echo "start.sh: server for port $port did not start (see $RUN_DIR)" >&2
	return 1
}

if [ "$MODE" = stop ]; then
	stop_servers
	exit 0
fi

# Host names -> 127.0.0.1, once.
for name in $HOST_NAMES; do
	if ! grep -qE "^[^#]*[[:space:]]$name([[:space:]]|$)" /etc/hosts; then
		echo "127.0.0.1 $name" >> /etc/hosts
	fi
done

mkdir -p "$UPDATE_ROOT/MUpdates" "$FTP_ROOT/Updates" "$MAIL_DIR" "$RUN_DIR"

# The update installer, dated (FILETIME) as its file.
INSTALLER=$HERE/../../bin/UpdateInstallerv2.exe
"$PY" -m zipfile -c "$UPDATE_ROOT/MUpdates/UpdateInstallerv2.zip" "$INSTALLER"
printf '[DownloadInfo]\r\nName=Update installer\r\nVersion=2\r\nInfo=Installs the downloaded updates\r\nDate=%s\r\nSource=UpdateInstallerv2.zip\r\nTarget=UpdateInstallerv2.zip\r\nAutoInstall=True\r\n' \
	$(( ($(stat -c %Y "$INSTALLER") + 11644473600) * 10000000 )) > "$UPDATE_ROOT/MUpdates/UpdateInstallerv2_updateInfo.txt"

stop_servers
for port in 80 21 25; do
	if port_open $port; then
		echo "start.sh: port $port on 127.0.0.1 is already in use" >&2
		exit 1
	fi
done

setsid "$PY" -m http.server 80 --bind 127.0.0.1 --directory "$UPDATE_ROOT" \
	> "$RUN_DIR/http.log" 2>&1 < /dev/null &
echo $! > "$RUN_DIR/http.pid"

setsid "$PY" "$HERE/ftp_server.py" "$FTP_ROOT" "$FTP_USER" "$FTP_PASSWORD" 127.0.0.1 21 \
	> "$RUN_DIR/ftp.log" 2>&1 < /dev/null &
echo $! > "$RUN_DIR/ftp.pid"

setsid "$PY" "$HERE/smtp_sink.py" "$MAIL_DIR" 127.0.0.1 25 \
	> "$RUN_DIR/smtp.log" 2>&1 < /dev/null &
echo $! > "$RUN_DIR/smtp.pid"

wait_port 80 "$(cat "$RUN_DIR/http.pid")" &&
wait_port 21 "$(cat "$RUN_DIR/ftp.pid")" &&
wait_port 25 "$(cat "$RUN_DIR/smtp.pid")" || { stop_servers; exit 1; }

echo "update server: http://updates.example/ over $UPDATE_ROOT"
echo "ftp server: ftp://$FTP_USER@updates.example/ over $FTP_ROOT"
echo "smtp server: smtp.helpdesk.example:25 into $MAIL_DIR"
