#!/bin/bash
# Builds the launcher and its stand-ins, then runs each job from a fresh copy of bin/; needs a display.
cd "$(dirname "$0")/.." || exit 1
t=$(mktemp -d) && mkdir $t/srv || exit 1
dotnet build src -o bin -v q -nologo && dotnet build stubs/SpTools -o bin -v q -nologo &&
	gcc -shared -fPIC stubs/wininet.c -o bin/libwininet.so &&
	dotnet build stubs/SpTools -o $t/v2 -p:Version=2.0.0.0 -v q -nologo >/dev/null || exit 1
python3 -m zipfile -c $t/srv/SpTools.zip $t/v2/SpTools.exe
python3 -m http.server 8585 --bind 127.0.0.1 --directory $t/srv >/dev/null 2>&1 &
trap "kill $!" EXIT
sleep 1
pass=0 fail=0

# fresh: a new copy of bin/ in $d, its own HOME and so its own registry
fresh() { d=$(mktemp -d -p $t); cp -r bin/. $d; }
# launch [BUTTON KEY]: runs $d's launcher from another folder, answering the box that shows BUTTON with KEY
launch() {
	[ -n "$1" ] && (timeout 20 xdotool search --sync --onlyvisible --name "^$1\$" >/dev/null && sleep 1 && xdotool key $2 && echo box >$d/box) &
	out=$(cd $t && HOME=$d timeout 30 mono $d/AppUpdater.exe)
	echo "$out exit $?"
	wait
	cat $d/box 2>/dev/null
}
check() {
	got=$(echo $3)
	if [ "$got" = "$2" ]; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL $1: got '$got'"; fi
}
offline() { sed -i 's|8585/"|9/"|' $d/AppUpdater.exe.config; }
proxy() {
	r=$d/.mono/registry/CurrentUser/software/velnera/sptools/proxy
	mkdir -p $r && echo '<values><value name="NetType" type="string">1</value></values>' >$r/values.xml
}
serve() { echo "<update version=\"$1\" package=\"SpTools.zip\"/>" >$t/srv/update.xml; }

fresh; offline
check "offline: warns, starts" "SpTools 1.0.0.0 exit 0 box" "$(launch OK Return)"
fresh; offline; proxy
check "offline, proxy: starts" "SpTools 1.0.0.0 exit 0" "$(launch)"
fresh; offline; proxy; rm $d/SpTools.exe
check "offline, no SpTools.exe" "exit 0 box" "$(launch OK Return)"

serve 1.0.0.0; fresh
check "no update" "SpTools 1.0.0.0 exit 0" "$(launch)"
serve 2.0.0.0; fresh
check "update, Yes" "SpTools 2.0.0.0 exit 0 box" "$(launch Yes Return)"
fresh
check "update, No" "SpTools 1.0.0.0 exit 0 box" "$(launch No Escape)"
fresh; rm $d/SpTools.exe
check "online, no SpTools.exe" "exit 0 box" "$(launch OK Return)"
rm $t/srv/update.xml; fresh
check "update.xml missing: starts" "SpTools 1.0.0.0 exit 0" "$(launch)"

echo "$pass passed, $fail failed"
[ $fail = 0 ]
