#!/bin/bash
# Installs and starts the stand-ins for the host's outside parts (see
# stubs/settings.env): MariaDB with the host's schema and an ODBC DSN, CUPS
# with two cups-pdf queues (one without trays, one with trays), and the host's
# version key in Mono's registry. Debian bookworm, run as root, no systemd.
# Safe to run again.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
. "$here/settings.env"
[ "$(id -u)" = 0 ] || { echo "setup.sh: run as root" >&2; exit 1; }

# 1. Packages (only when some are missing).
pkgs="mono-devel libmono-system-windows-forms4.0-cil libmono-system-data4.0-cil
 xvfb xauth mariadb-server unixodbc odbc-mariadb cups cups-client cups-bsd
 printer-driver-cups-pdf poppler-utils fonts-liberation fontconfig"
missing=""
for p in $pkgs; do
    [ "$(dpkg-query -W -f='${Status}' "$p" 2>/dev/null)" = "install ok installed" ] || missing="$missing $p"
done
if [ -n "$missing" ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq --no-install-recommends $missing
fi

# 2. MariaDB: start it, wait until it answers, apply the schema.
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
fi
for i in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
mariadb-admin ping >/dev/null 2>&1 || { echo "setup.sh: MariaDB did not start" >&2; exit 1; }
mariadb < "$here/schema.sql"

# 3. ODBC DSN in /etc/odbc.ini (the section is rewritten on each run).
driver=$(dpkg -L odbc-mariadb | grep '/libmaodbc\.so$' | head -1)
touch /etc/odbc.ini
awk -v s="[$ZALVARIO_DSN]" '/^\[/{skip=($0==s)} !skip' /etc/odbc.ini > /etc/odbc.ini.new
cat >> /etc/odbc.ini.new <<INI
[$ZALVARIO_DSN]
Description = Stand-in for the host's database (MariaDB)
Driver      = $driver
Server      = localhost
Socket      = /run/mysqld/mysqld.sock
Database    = $ZALVARIO_COMPANYDB
INI
mv /etc/odbc.ini.new /etc/odbc.ini

# 4. cups-pdf writes every job into one fixed folder, named <title>-job_<id>.pdf.
#    (/var/spool/cups-pdf/** is also what an AppArmor profile for cups allows.)
mkdir -p "$ZALVARIO_PDF_OUT"
chmod 755 "$ZALVARIO_PDF_OUT"
sed -i -e "s|^#\?Out .*|Out $ZALVARIO_PDF_OUT|" \
       -e "s|^#\?AnonDirName .*|AnonDirName $ZALVARIO_PDF_OUT|" \
       -e 's|^#\?Label .*|Label 2|' \
       -e 's|^#\?UserUMask .*|UserUMask 0022|' /etc/cups/cups-pdf.conf

# 5. CUPS: start cupsd (it runs as root, as the cups-pdf backend needs), wait,
#    make the queues.
cups_up() { [[ "$(lpstat -r 2>/dev/null)" == *"is running"* ]]; }
if ! cups_up; then
    service cups start >/dev/null 2>&1 || /usr/sbin/cupsd
fi
for i in $(seq 30); do cups_up && break; sleep 1; done
cups_up || { echo "setup.sh: cupsd did not start" >&2; exit 1; }
ppd=$(lpinfo -m 2>/dev/null | awk '$1 ~ /CUPS-PDF_noopt\.ppd$/ {print $1; exit}')
[ -n "$ppd" ] || { echo "setup.sh: no cups-pdf PPD found" >&2; exit 1; }
lpadmin -p "$ZALVARIO_PRINTER" -v cups-pdf:/ -m "$ppd" -E 2>/dev/null
lpadmin -p "$ZALVARIO_TRAY_PRINTER" -v cups-pdf:/ -P "$here/TrayPrinter.ppd" -E 2>/dev/null
# PDF jobs (from pdfprint) go through poppler's pdftops: Ghostscript's
# renderer turns some fonts into Type 3 that pdftotext cannot read back.
for q in "$ZALVARIO_PRINTER" "$ZALVARIO_TRAY_PRINTER"; do
    lpadmin -p "$q" -o pdftops-renderer-default=pdftops
done
lpadmin -d "$ZALVARIO_PRINTER"
[[ "$(lpoptions -p "$ZALVARIO_TRAY_PRINTER" -l)" == *"InputSlot"*"Tray1"* ]] || { echo "setup.sh: $ZALVARIO_TRAY_PRINTER has no trays" >&2; exit 1; }

# 6. The host's version key, read by the engine from HKLM in Mono's registry.
key="LocalMachine/software/microsoft/business solutions/great plains/v18"
mkdir -p "/etc/mono/registry/$key"
[ -z "${MONO_REGISTRY_PATH:-}" ] || mkdir -p "$MONO_REGISTRY_PATH/$key"

echo "setup done: DSN $ZALVARIO_DSN, queues $ZALVARIO_PRINTER and $ZALVARIO_TRAY_PRINTER, PDFs in $ZALVARIO_PDF_OUT"
