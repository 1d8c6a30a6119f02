#!/usr/bin/env bash
# Installs what is missing, compiles the stand-ins into src/bin/, builds the SQL Server stand-in,
# and creates and loads the database.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mcs >/dev/null || need+=(mono-devel)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || need+=(nginx-light)
[ -f /usr/share/fonts/truetype/dejavu/DejaVuSans.ttf ] || need+=(fonts-dejavu-core)
[ -x /usr/lib/postgresql/15/bin/postgres ] || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}"
fi

mkdir -p src/bin src/ExportFiles/TradeFiles src/ExportFiles/DematBatch /var/lib/erp/sqlfiles/updatedfile
chmod -R a+rwX /var/lib/erp
for stub in stubs/*/; do
    name=$(basename "$stub")
    [ "$name" = SqlServer ] && continue
    mcs -nologo -target:library -r:System.Web -r:System.Data -r:System.Web.Extensions -out:"src/bin/$name.dll" "$stub"*.cs
done
ln -sf ../stubs/SignIn.aspx src/SignIn.aspx
dotnet build lib -nologo -v q -o .run/lib
find .run/lib -maxdepth 1 -name '*.dll' ! -name Packages.dll -exec cp {} src/bin/ \;
cp /usr/lib/mono/4.5/Facades/netstandard.dll src/bin/
dotnet build stubs/SqlServer -nologo -v q -c Release -o .run/sqlserver

pg_ctlcluster 15 main start 2>/dev/null || true
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
drop database if exists erp with (force);
do $$ begin
  if not exists (select 1 from pg_roles where rolname = 'erp') then create role erp login superuser password 'erp'; end if;
end $$;
create database erp owner erp;
SQL
for f in db/schema.sql db/procedures/*.sql db/seed.sql; do
    [ -f "$f" ] && PGPASSWORD=erp psql -h 127.0.0.1 -U erp -d erp -q -v ON_ERROR_STOP=1 -f "$f"
done
echo "build: done"
