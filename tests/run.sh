#!/usr/bin/env bash
# Runs the setup as a user would, against the stand-ins in stubs/, under X: xvfb-run -a bash tests/run.sh
cd "$(dirname "$0")/.." && dotnet build src -v q -nologo >/dev/null || exit 1
T=$(mktemp -d); export TMPDIR=$T SCHTASKS_DIR=$T MONO_REGISTRY_PATH=$T/reg PATH=$PWD/stubs:$PATH
P=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 stubs/api.py $P 2>/dev/null & trap "kill $!" EXIT
until (: </dev/tcp/127.0.0.1/$P) 2>/dev/null; do sleep .1; done
pass=0 fail=0 staff="/user=staff@lormedor.com /password=staff-pass" task="$T/LORMEDOR IT Asset Agent"
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
setup() { mono src/bin/Debug/net48/AgentSetup.exe /api=http://127.0.0.1:$P "$@" >/dev/null 2>&1; }
answer() { xdotool search --sync --onlyvisible --name "LORMEDOR IT Asset Agent" windowfocus --sync; sleep 1; xdotool "$@"; }
installed() { # token, customer name, folder
  for i in {1..20}; do [ -f $3/agent.log ] && break; sleep .5; done
  grep -q "\"Token\":\"$1\".*\"CustomerName\":\"$2\"" $3/agent.json && [ -x $3/agent.exe -a -f "$task DAILY" -a -f "$task ONLOGON" -a -f $3/agent.log ]
}
check "staff install" 'setup /S $staff /customer=C001 /dir=$T/a && installed st-c001 "Siam Dental Clinic" $T/a'
check "silent uninstall" 'setup /S /uninstall && [ ! -e $T/a -a ! -e "$task DAILY" ]; setup /uninstall /S; [ $? = 2 ]'
check "token install" 'setup /S /token=st-c002 /customer=C002 /dir=$T/b /nodaily /nologon /norun &&
  grep -q "Chiang Mai Print House" $T/b/agent.json && ! ls $T/b/agent.log "$task"* 2>/dev/null'
check "staff account, no customer" 'setup /S $staff /dir=$T/c; [ $? = 64 -a ! -e $T/c ]'
check "wrong password" 'setup /S /user=staff@lormedor.com /password=x; [ $? = 65 ]'
check "missing credentials" 'setup /S /token=st-c001; [ $? = 64 ]'
check "folder is a file" 'setup /S $staff /customer=C001 /dir=$0; [ $? = 1 ] && grep -q ERROR: $T/*.log'
setup & answer type "$(printf 'http://127.0.0.1:%s\tstaff@lormedor.com\tstaff-pass\tC002\t%s' $P $T/w)"; xdotool key Return
check "wizard install" 'installed st-c002 "Chiang Mai Print House" $T/w'
pkill -f AgentSetup.exe; wait $!
setup /uninstall & answer key Tab Return; wait $!
check "uninstall, No" '[ $? = 1 -a -e $T/w ]'
setup /uninstall & answer key Return; sleep 1; xdotool key Return; wait $!
check "uninstall, Yes" '[ $? = 0 -a ! -e $T/w ]'
echo "$pass passed, $fail failed"; [ $fail = 0 ]
