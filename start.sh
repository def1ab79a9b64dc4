#!/usr/bin/env bash
# Runs the updater as a user does, against the stand-ins in stubs/: builds, lays out under the temp
# folder a Power Cast folder (the updater, the stand-in Power_Cast.exe 1.0.0, wwwroot/) and a served
# folder (version.txt 2.0.0 and the stand-in built at 2.0.0), starts the stand-in update service and
# runs the updater in the Power Cast folder; the service stops when the updater ends.
set -e
cd "$(dirname "$0")"
dotnet build PowerCast.slnx >/dev/null
run=$(mktemp -d)
mkdir -p "$run/Power Cast/wwwroot" "$run/served/powercastservice"
cp src/Power_Cast.Updater/bin/Debug/net48/PowerCastUpdater.exe stubs/Power_Cast/bin/Debug/net48/Power_Cast.exe "$run/Power Cast/"
dotnet build stubs/Power_Cast -p:Version=2.0.0 -p:IntermediateOutputPath=obj/served/ -o "$run/served/powercastservice" >/dev/null
echo 2.0.0 > "$run/served/powercastservice/version.txt"
port=${PORT:-3330}
python3 stubs/update_service.py "$run/served" "$port" 2>"$run/service.log" &
trap "kill $!" EXIT
sleep 1
echo "Power Cast folder: $run/Power Cast"
cd "$run/Power Cast"
http_proxy=http://127.0.0.1:$port mono PowerCastUpdater.exe
