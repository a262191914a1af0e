#!/usr/bin/env bash
# Compila el sitio, crea la base de datos SQLite a partir de src/App_Data/GRSalas.sql si no existe, y sirve el sitio
# con fastcgi-mono-server4 y nginx en http://127.0.0.1:$PUERTO/ (8080 por defecto) hasta que se detiene (Ctrl+C).
#   PUERTO   puerto de nginx (8080)
#   RAIZ     raíz web que se sirve (src/); las pruebas sirven una copia con su propia base de datos
#   COMPILAR 0 para no compilar
set -euo pipefail
cd "$(dirname "$0")"
PUERTO=${PUERTO:-8080}
PUERTO_FCGI=$((PUERTO + 1000))
RAIZ=$(cd "${RAIZ:-src}" && pwd)
TRABAJO=$PWD/.run/$PUERTO

if [ "${COMPILAR:-1}" != 0 ]; then
    dotnet build GRSalas.csproj -nologo -v q
fi
if [ ! -f "$RAIZ/App_Data/GRSalas.db" ]; then
    sqlite3 "$RAIZ/App_Data/GRSalas.db" < "$RAIZ/App_Data/GRSalas.sql"
fi

mkdir -p "$TRABAJO"
sed -e "s|@TRABAJO@|$TRABAJO|g" -e "s|@PUERTO@|$PUERTO|g" -e "s|@PUERTO_FCGI@|$PUERTO_FCGI|g" -e "s|@RAIZ@|$RAIZ|g" \
    stubs/nginx.conf > "$TRABAJO/nginx.conf"

fastcgi-mono-server4 /applications=/:"$RAIZ" /socket=tcp:127.0.0.1:$PUERTO_FCGI > "$TRABAJO/fastcgi.log" 2>&1 &
FCGI=$!
nginx -c "$TRABAJO/nginx.conf" &
NGINX=$!
trap 'kill $NGINX $FCGI 2>/dev/null; wait 2>/dev/null' EXIT INT TERM
echo "GRSalas: http://127.0.0.1:$PUERTO/Login.aspx"
wait -n
