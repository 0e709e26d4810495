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

echo "$pass passed, $fail failed"; [ $fail = 0 ]
