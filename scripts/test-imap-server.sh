#!/usr/bin/env bash
# Test IMAP server for runs and tests: Debian's dovecot-imapd on 127.0.0.1, from a private config dir, standing in
# for the providers' IMAP servers.
#
#   scripts/test-imap-server.sh start   install dovecot-imapd if missing, seed the mailboxes afresh, (re)start, wait
#   scripts/test-imap-server.sh stop
#
# Ports: IMAP 10143 (plain, STARTTLS offered), IMAPS 10993 (implicit TLS); self-signed certificate. The app's IMAP
# clients (SecureSocketOptions.Auto) start TLS at once only on port 993, so the app is pointed at 10143.
# Users (password = <name>-pass), hierarchy separator "/":
#   alice@example.com  INBOX 3, Sent 2, Work 1, Work/2024 2 messages (some with attachments)
#   bob@example.com    empty INBOX (a destination)
#   carol@example.com  INBOX 30 messages (trial limit of 25)
#   dave@example.com   empty INBOX (a test changes its password part-way)
#   erin@example.com   Clients/Acme/Invoices 1, Suppliers/Acme/Orders 1 message (one folder name under two parents)
set -euo pipefail

DIR="${IMAP_DIR:-/tmp/ixvanex-imap}"
PORT="${IMAP_PORT:-10143}"
SPORT="${IMAPS_PORT:-10993}"
CONF="$DIR/dovecot.conf"

stop_server() {
	if [ -f "$DIR/run/master.pid" ]; then
		local pid
		pid="$(cat "$DIR/run/master.pid")"
		if kill -0 "$pid" 2>/dev/null; then
			kill "$pid"
			for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
		fi
		rm -f "$DIR/run/master.pid"
	fi
}

# msg USER FOLDER N: writes standard input as message N (read) of FOLDER ("" = INBOX) in USER's maildir tree.
msg() {
	local d="$DIR/mail/$1/Maildir/${2:-INBOX}"
	mkdir -p "$d/cur" "$d/new" "$d/tmp"
	cat > "$d/cur/$((1700000000 + $3)).M$3P1.seed:2,S"
}

b64() { printf '%s' "$1" | base64 -w 76; }

seed() {
	rm -rf "$DIR/mail"
	mkdir -p "$DIR/mail/bob@example.com/Maildir/INBOX/"{cur,new,tmp}
	for f in INBOX Clients Suppliers Clients/Acme Suppliers/Acme; do
		mkdir -p "$DIR/mail/erin@example.com/Maildir/$f/"{cur,new,tmp}
	done

	msg alice@example.com "" 1 <<EOF
From: Dave Miller <dave@example.org>
To: Alice Archer <alice@example.com>
Subject: Project kickoff agenda
Date: Mon, 08 Jan 2024 09:15:00 +0000
Message-ID: <seed1@example.org>
MIME-Version: 1.0
Content-Type: text/plain; charset=utf-8

Hi Alice,

The kickoff is on Thursday. Agenda: scope, roles, dates.

Dave
EOF
	msg alice@example.com "" 2 <<EOF
From: Erin Cole <erin@example.net>
To: Alice Archer <alice@example.com>
Cc: Bob Baker <bob@example.com>
Subject: Quarterly report attached
Date: Wed, 14 Feb 2024 16:40:00 +0000
Message-ID: <seed2@example.net>
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary="mix-2"

--mix-2
Content-Type: text/plain; charset=utf-8

Please find the quarterly report attached.
--mix-2
Content-Type: text/csv; name="report.csv"
Content-Disposition: attachment; filename="report.csv"
Content-Transfer-Encoding: base64

$(b64 $'quarter,revenue\nQ1,1200\nQ2,1350\n')
--mix-2--
EOF
	msg alice@example.com "" 3 <<EOF
From: Frank Ode <frank@example.com>
To: Alice Archer <alice@example.com>
Subject: Photos from the trip
Date: Wed, 20 Mar 2024 11:05:00 +0000
Message-ID: <seed3@example.com>
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary="mix-3"

--mix-3
Content-Type: multipart/related; boundary="rel-3"; type="text/html"

--rel-3
Content-Type: text/html; charset=utf-8

<html><body><p>Here is the <b>lake</b> picture:</p><img src="cid:lake@example.com" alt="lake"></body></html>
--rel-3
Content-Type: image/png; name="lake.png"
Content-Disposition: inline; filename="lake.png"
Content-ID: <lake@example.com>
Content-Transfer-Encoding: base64

iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==
--rel-3--
--mix-3
Content-Type: text/plain; charset=utf-8; name="notes.txt"
Content-Disposition: attachment; filename="notes.txt"
Content-Transfer-Encoding: base64

$(b64 $'Trip notes: day 1 lake, day 2 hills.\n')
--mix-3--
EOF
	msg alice@example.com Sent 4 <<EOF
From: Alice Archer <alice@example.com>
To: Dave Miller <dave@example.org>
Subject: Re: Project kickoff agenda
Date: Tue, 09 Jan 2024 08:30:00 +0000
Message-ID: <seed4@example.com>
In-Reply-To: <seed1@example.org>
MIME-Version: 1.0
Content-Type: text/plain; charset=utf-8

Thanks Dave, Thursday works for me.
EOF
	msg alice@example.com Sent 5 <<EOF
From: Alice Archer <alice@example.com>
To: Erin Cole <erin@example.net>
Subject: Invoice for February
Date: Thu, 15 Feb 2024 10:00:00 +0000
Message-ID: <seed5@example.com>
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary="mix-5"

--mix-5
Content-Type: text/plain; charset=utf-8

The invoice for February is attached.
--mix-5
Content-Type: text/plain; charset=utf-8; name="invoice.txt"
Content-Disposition: attachment; filename="invoice.txt"
Content-Transfer-Encoding: base64

$(b64 $'Invoice 2024-02\nTotal: 480 EUR\n')
--mix-5--
EOF
	msg alice@example.com Work 6 <<EOF
From: Grace Hall <grace@example.org>
To: Alice Archer <alice@example.com>
Subject: Team offsite plan
Date: Fri, 05 Apr 2024 14:20:00 +0000
Message-ID: <seed6@example.org>
MIME-Version: 1.0
Content-Type: text/html; charset=utf-8

<html><body><h1>Offsite</h1><p>We meet at the harbour on <i>May 3rd</i>.</p></body></html>
EOF
	msg alice@example.com Work/2024 7 <<EOF
From: Heidi Stone <heidi@example.org>
To: Alice Archer <alice@example.com>
Subject: Budget 2024 draft
Date: Fri, 10 May 2024 09:00:00 +0000
Message-ID: <seed7@example.org>
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary="mix-7"

--mix-7
Content-Type: text/plain; charset=utf-8

Draft budget attached, comments welcome.
--mix-7
Content-Type: text/csv; name="budget.csv"
Content-Disposition: attachment; filename="budget.csv"
Content-Transfer-Encoding: base64

$(b64 $'item,amount\ntravel,900\ntools,300\n')
--mix-7--
EOF
	msg alice@example.com Work/2024 8 <<EOF
From: Ivan Petrov <ivan@example.org>
To: Alice Archer <alice@example.com>
Subject: Release checklist
Date: Fri, 21 Jun 2024 17:45:00 +0000
Message-ID: <seed8@example.org>
MIME-Version: 1.0
Content-Type: text/plain; charset=utf-8

Checklist for the release:
From the top: tests, notes, tag.
>From here on, ship it.
EOF
	msg erin@example.com Clients/Acme/Invoices 9 <<EOF
From: Acme Billing <billing@example.org>
To: Erin Cole <erin@example.com>
Subject: Invoice 1001
Date: Mon, 01 Jul 2024 09:00:00 +0000
Message-ID: <seed9@example.org>
MIME-Version: 1.0
Content-Type: text/plain; charset=utf-8

Invoice 1001 for June.
EOF
	msg erin@example.com Suppliers/Acme/Orders 10 <<EOF
From: Erin Cole <erin@example.com>
To: Acme Sales <sales@example.org>
Subject: Order 2002
Date: Tue, 02 Jul 2024 10:00:00 +0000
Message-ID: <seed10@example.com>
MIME-Version: 1.0
Content-Type: text/plain; charset=utf-8

Please ship order 2002.
EOF
	for n in $(seq 1 30); do
		msg carol@example.com "" "$n" <<EOF
From: Sender $n <sender$n@example.org>
To: Carol Cruz <carol@example.com>
Subject: Carol message $(printf '%02d' "$n")
Date: $(LC_ALL=C date -u -d "2024-01-01 +$((n - 1)) days 12:00" '+%a, %d %b %Y %H:%M:%S +0000')
Message-ID: <carol$n@example.org>
MIME-Version: 1.0
Content-Type: text/plain; charset=utf-8

Message number $n for Carol.
EOF
	done
	chown -R mail:mail "$DIR/mail"
}

write_config() {
	mkdir -p "$DIR/run" "$DIR/state"
	if [ ! -f "$DIR/cert.pem" ]; then
		openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
			-addext subjectAltName=DNS:localhost,IP:127.0.0.1 \
			-keyout "$DIR/key.pem" -out "$DIR/cert.pem" 2>/dev/null
	fi
	cat > "$DIR/users" <<EOF
alice@example.com:{PLAIN}alice-pass
bob@example.com:{PLAIN}bob-pass
carol@example.com:{PLAIN}carol-pass
dave@example.com:{PLAIN}dave-pass
erin@example.com:{PLAIN}erin-pass
EOF
	# dovecot 2.3 syntax (Debian bookworm).
	cat > "$CONF" <<EOF
base_dir = $DIR/run
state_dir = $DIR/state
log_path = $DIR/dovecot.log
protocols = imap
listen = 127.0.0.1
ssl = yes
ssl_cert = <$DIR/cert.pem
ssl_key = <$DIR/key.pem
disable_plaintext_auth = no
auth_mechanisms = plain login
# answer a wrong password at once (the default waits 2 s per attempt) so the tests stay quick
auth_failure_delay = 0 secs
# the tests run several programs at once, each holding a few connections as the same user
protocol imap {
  mail_max_userip_connections = 100
}
first_valid_uid = 1
# one directory per folder, nested as on the server ("Work/2024" is Maildir/Work/2024)
mail_location = maildir:$DIR/mail/%u/Maildir:LAYOUT=fs:INBOX=$DIR/mail/%u/Maildir/INBOX
namespace inbox {
  inbox = yes
  separator = /
  prefix =
}
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $DIR/users
}
userdb {
  driver = static
  args = uid=mail gid=mail home=$DIR/mail/%u
}
service imap-login {
  inet_listener imap {
    address = 127.0.0.1
    port = $PORT
  }
  inet_listener imaps {
    address = 127.0.0.1
    port = $SPORT
    ssl = yes
  }
}
EOF
}

start_server() {
	if ! command -v dovecot >/dev/null 2>&1; then
		apt-get update
		DEBIAN_FRONTEND=noninteractive apt-get install -y dovecot-imapd
	fi
	stop_server
	mkdir -p "$DIR"
	chmod 755 "$DIR"
	write_config
	seed
	dovecot -c "$CONF"
	for _ in $(seq 100); do
		if timeout 2 bash -c "exec 3<>/dev/tcp/127.0.0.1/$PORT && read -r line <&3 && [[ \$line == '* OK'* ]]" 2>/dev/null; then
			echo "test IMAP server on 127.0.0.1:$PORT (STARTTLS) and :$SPORT (TLS), data in $DIR"
			return 0
		fi
		sleep 0.1
	done
	echo "dovecot did not answer on port $PORT; see $DIR/dovecot.log" >&2
	return 1
}

case "${1:-}" in
	start) start_server ;;
	stop) stop_server ;;
	*) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
