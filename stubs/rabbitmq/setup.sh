#!/bin/bash
# Not a stand-in: this sets up the REAL message broker (Debian's rabbitmq-server) on this machine
# so that the agent's unchanged built-in AmqConfig (host service.example, AMQP over TLS on 5671,
# its built-in user and password) reaches it:
#   - a CA and a server certificate for service.example (openssl), the CA trusted by the system
#     and, through Debian's ca-certificates-mono hook, by Mono;
#   - "127.0.0.1 service.example" in /etc/hosts;
#   - /etc/rabbitmq/rabbitmq.conf with the TLS listener on 5671 (plain 5672 kept);
#   - the broker started (rabbitmq-server -detached) and the agent's user with full rights on "/".
# Run as root; running it again changes nothing that is already in place.
set -euo pipefail

CERTS=/etc/rabbitmq/certs
CONF=/etc/rabbitmq/rabbitmq.conf
HOST=service.example
AMQ_USER='<AMQ_USERNAME>'
AMQ_PASS='<AMQ_PASSWORD>'

mkdir -p "$CERTS"
cd "$CERTS"
if [ ! -f ca.pem ] || [ ! -f server.pem ] || [ ! -f server.key ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=DravoTia test CA" \
        -keyout ca.key -out ca.pem
    openssl req -newkey rsa:2048 -nodes -subj "/CN=$HOST" -keyout server.key -out server.csr
    printf 'subjectAltName=DNS:%s\nextendedKeyUsage=serverAuth\n' "$HOST" > server.ext
    openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 3650 \
        -extfile server.ext -out server.pem
fi
chown -R rabbitmq:rabbitmq "$CERTS" 2>/dev/null || true
chmod 644 ca.pem server.pem
chmod 640 server.key ca.key

# trust the CA (system store; ca-certificates-mono's hook runs cert-sync for Mono)
if ! cmp -s ca.pem /usr/local/share/ca-certificates/dravotia-test-ca.crt; then
    cp ca.pem /usr/local/share/ca-certificates/dravotia-test-ca.crt
    update-ca-certificates
fi

grep -qE "^127\.0\.0\.1[[:space:]]+$HOST([[:space:]]|$)" /etc/hosts || echo "127.0.0.1 $HOST" >> /etc/hosts

NEWCONF=$(cat <<CONFEOF
listeners.tcp.default = 5672
listeners.ssl.default = 5671
ssl_options.cacertfile = $CERTS/ca.pem
ssl_options.certfile = $CERTS/server.pem
ssl_options.keyfile = $CERTS/server.key
ssl_options.verify = verify_none
ssl_options.fail_if_no_peer_cert = false
CONFEOF
)
running() { rabbitmqctl -q status >/dev/null 2>&1; }
if [ ! -f "$CONF" ] || [ "$(cat "$CONF")" != "$NEWCONF" ]; then
    echo "$NEWCONF" > "$CONF"
    if running; then rabbitmqctl stop; fi
fi

if ! running; then
    rabbitmq-server -detached
fi
for i in $(seq 1 60); do
    if rabbitmqctl -q await_startup --timeout 10 >/dev/null 2>&1; then break; fi
    [ "$i" = 60 ] && { echo "rabbitmq-server did not start" >&2; exit 1; }
    sleep 2
done

if rabbitmqctl -q list_users | awk '{print $1}' | grep -qxF "$AMQ_USER"; then
    rabbitmqctl change_password "$AMQ_USER" "$AMQ_PASS" >/dev/null
else
    rabbitmqctl add_user "$AMQ_USER" "$AMQ_PASS" >/dev/null
fi
rabbitmqctl set_permissions -p / "$AMQ_USER" ".*" ".*" ".*" >/dev/null
echo "RabbitMQ ready: amqps://$HOST:5671 (plain 5672), user $AMQ_USER"
