#!/bin/bash
# Each test runs the built exe from its own copy of out/.
cd "$(dirname "$0")/.."; pass=0; fail=0
check(){ if [ "$2" = "$3" ]; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL $1: got [$2] wanted [$3]"; fi; }
t=$(mktemp -d); trap 'rm -rf "$t"' EXIT
fresh(){ d=$(mktemp -d -p "$t"); cp -a out/. "$d"; }

refusal(){ fresh; eval "$2"; r=$(BRINETEC_OPERATIONS_PANEL_PORT=${port:-4877} mono "$d/LauncherBridge.exe" 2>&1 </dev/null); check "$1" "$r|$?" "$3|1"; port=; }
refusal installing 'touch $d/installing.json' 'Trwa instalacja lub odzyskiwanie instalacji. Uruchom ponownie instalator.'
refusal id 'echo 3.12.0-w4.7/../x >$d/active.txt' 'Nieprawidłowy identyfikator wydania.'
refusal data 'echo data >$d/data-root.txt' 'Nieprawidłowy magazyn danych.'
refusal port 'port=80' 'Nieprawidłowy port.'

fresh; touch "$d/a b.txt"
r=$(mono "$d/Launcher.exe" "$d/a b.txt" 'https://example.com/x y' --installed-check | tr '\n' '|'; echo "${PIPESTATUS[0]}")
check open "$r" "$d/releases/3.12.0-w4.7|$d/a b.txt|https://example.com/x%20y|--installed-check|/tmp/operations/data|/tmp/operations/desktop-v2|0"

for a in https://user:pw@example.com/ /nie/ma/pliku; do
 fresh; mono "$d/Launcher.exe" "$a" >"$d/log" & m=$!
 timeout 20 xdotool search --sync --onlyvisible --name 'Brinetec Operations' windowfocus --sync key Return
 timeout 20 tail --pid=$m -f /dev/null || kill $m; wait $m; r=$?; check "box $a" "$(cat "$d/log")|$r" "|1"
done

fresh; r=$(printf 'a\nb\n' | BRINETEC_OPERATIONS_PANEL_PORT=5000 mono "$d/LauncherBridge.exe" 2>"$d/err"; echo "|$?")
check bridge "$r|$(cat "$d/err")" "a
b
|3|port 5000"

echo "$pass passed, $fail failed"; [ $fail = 0 ]
