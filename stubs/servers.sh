#!/usr/bin/env bash
# Sustituye a los servidores externos que alcanzan la suite y sus certificados: el respondedor
# OCSP y la dirección de las CRL (AIA y CRL DP de los certificados) y la autoridad de sellado de
# tiempo (TSA). Todos en 127.0.0.1, sobre la PKI que hizo stubs/pki.sh en DIR. OCSP y TSA los
# contesta openssl a través de stubs/responder.py (el servidor de `openssl ocsp -port` de
# openssl 3.0 escucha en todas las direcciones y se queda en bucle si un cliente cierra sin pedir).
# Uso: bash stubs/servers.sh start|stop|stop-ocsp|stop-tsa|stop-crl DIR
#   start     arranca lo que no esté en marcha (ocsp, crl, tsa), espera a que cada puerto conteste y
#             escribe $HOME/.config/Firmar/config con la URL de la TSA ("stamping" + URL).
#   stop      los para todos; stop-ocsp / stop-tsa / stop-crl paran solo uno ("start" lo vuelve a arrancar).
#   PIDs en DIR/ocsp.pid, DIR/crl.pid, DIR/tsa.pid (y todos en DIR/pids); registros en DIR/logs/.
set -u
cmd=${1:?uso: servers.sh start|stop|stop-ocsp|stop-tsa|stop-crl DIR}
DIR=$(cd "${2:?falta DIR}" && pwd) || exit 1
HERE=$(cd "$(dirname "$0")" && pwd)
. "$DIR/ports.env"
mkdir -p "$DIR/logs"

vivo() { [ -f "$DIR/$1.pid" ] && kill -0 "$(cat "$DIR/$1.pid")" 2>/dev/null; }
listar() { cat "$DIR"/{ocsp,crl,tsa}.pid > "$DIR/pids" 2>/dev/null || true; }

parar() {
  if vivo "$1"; then
    local pid; pid=$(cat "$DIR/$1.pid"); kill "$pid"
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  fi
  rm -f "$DIR/$1.pid"; listar
}

# lanzar NOMBRE PUERTO ORDEN...
lanzar() {
  local name=$1 port=$2; shift 2
  vivo "$name" && return 0
  if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    echo "servers.sh: el puerto $port ya está ocupado (¿otra PKI en marcha?)" >&2; return 1
  fi
  "$@" >"$DIR/logs/$name.log" 2>&1 </dev/null &
  echo $! > "$DIR/$name.pid"; listar
  for _ in $(seq 100); do
    vivo "$name" || break
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && return 0
    sleep 0.1
  done
  echo "servers.sh: $name no contesta en 127.0.0.1:$port (ver $DIR/logs/$name.log)" >&2; return 1
}

case $cmd in
  start)
    lanzar ocsp "$OCSP_PORT" python3 "$HERE/responder.py" ocsp "$DIR" "$OCSP_PORT" || exit 1
    lanzar crl "$HTTP_PORT" python3 -m http.server --bind 127.0.0.1 "$HTTP_PORT" --directory "$DIR/crl" || exit 1
    lanzar tsa "$TSA_PORT" python3 "$HERE/responder.py" tsa "$DIR" "$TSA_PORT" || exit 1
    # buscarUrlStamping lee ApplicationData + "\Firmar\config" (con MONO_IOMAP=all: ~/.config/Firmar/config).
    mkdir -p "$HOME/.config/Firmar"
    printf 'stamping\nhttp://127.0.0.1:%s/\n' "$TSA_PORT" > "$HOME/.config/Firmar/config" ;;
  stop) parar ocsp; parar crl; parar tsa ;;
  stop-ocsp|stop-tsa|stop-crl) parar "${cmd#stop-}" ;;
  *) echo "uso: servers.sh start|stop|stop-ocsp|stop-tsa|stop-crl DIR" >&2; exit 2 ;;
esac
