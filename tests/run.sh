#!/usr/bin/env bash
# The page's calls through HTTP, as start.sh serves it; ends what start.sh started.
cd "$(dirname "$0")/.."
bash start.sh || exit 1
jar=$(mktemp)
trap 'kill $(cat run/pids); rm -f "$jar"' EXIT
base=http://127.0.0.1:8080
pt=P$$$(date +%s)
pass=0 fail=0

check() { # name, then a command that must succeed
    if "${@:2}"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi
}
has() { local text=$1; shift; for part; do grep -qF -- "$part" <<< "$text" || return 1; done; }
lacks() { ! grep -qF -- "$2" <<< "$1"; }
# A call's answer run as JavaScript with a stand-in frame element: prints the method it calls and its data.
call() { # [path prefix] arrParam, then curl's form fields
    local prefix=""
    [[ $1 == /* ]] && { prefix=$1; shift; }
    curl -s -b "$jar" "$base$prefix/src/Antenatalcourse.aspx?arrParam=$1" "${@:2}" | node -e '
        const body = require("fs").readFileSync(0, "utf8").replace(/^<script>|<\/script>$/g, "");
        new Function("window", body)({ frameElement: new Proxy({}, { get: (_, m) => v => console.log(m, JSON.stringify(v)) }) });'
}

curl -s -c "$jar" "$base/stubs/Login.aspx?USER_CD=DR1" > /dev/null
curl -s -b "$jar" -c "$jar" "$base/AntenatalPrintView/stubs/Login.aspx?USER_CD=DR1" > /dev/null

out=$(call "addRow^$pt^DR1" -d txtfooterdate=2026-01-05 -d txtfooterBP=110/70 -d OpenKey=V1 -d txtFooterComments=first)
check "addRow returns the row with its visit and comments" has "$out" 'addrow [{' '"OPN_KEY":"V1","AC_COLLDATE":"2026-01-05"' \
    '"AC_BP":"110/70"' '"AC_COMMENTS":"first","USER_CD":"DR1"'
slno=$(grep -o '"SLNO":"[0-9]*"' <<< "$out" | grep -o '[0-9]*')
call "addRow^$pt^DR1" -d txtfooterdate=2026-01-20 -d OpenKey=V1 -d txtFooterComments=second > /dev/null
call "addRow^$pt^DR1" -d txtfooterdate=2025-06-01 -d OpenKey=V2 -d txtFooterComments=older > /dev/null

check "SaveCourseDetails answers ShowMsgSave with the saved history" has "$(call "SaveCourseDetails^$pt^DR1^INSERT" -d PrevOpnkey=V1 -d txtGravida=2 -d txtPara=1)" \
    "ShowMsgSave [{\"PT_NO\":\"$pt\",\"STARTOPNKEY\":\"V1\",\"GRAVIDA\":\"2\""
check "ClearValue returns the saved history" has "$(call "ClearValue^$pt^DR1")" "ClearValue [{\"PT_NO\":\"$pt\",\"STARTOPNKEY\":\"V1\",\"GRAVIDA\":\"2\",\"PARA\":\"1\""

out=$(call "FillCourseDetails^$pt^DR1^^V1")
check "FillCourseDetails shows the history and the visit's rows" has "$out" 'setData {' \
    "\"BindKey\":\"PREV_PREG_DET.PT_NO\",\"Rows\":[{\"PT_NO\":\"$pt\",\"STARTOPNKEY\":\"V1\",\"GRAVIDA\":\"2\"" \
    '"BindKey":"AN_COURSE_DET.AC_GESTAGE"' '"AC_COMMENTS":"first"' '"AC_COMMENTS":"second"'
check "FillCourseDetails leaves out other visits" lacks "$out" '"AC_COMMENTS":"older"'
out=$(call "FillCourseDetails^$pt^DR1^^V1" -d Mode=PREVIOUS)
check "FillCourseDetails Mode=PREVIOUS shows the other visits only" has "$out" '"AC_COMMENTS":"older"'
check "FillCourseDetails Mode=PREVIOUS leaves out this visit" lacks "$out" '"AC_COMMENTS":"first"'

check "LoadPreviousDetails returns the other visits with their Datetime" has "$(call "LoadPreviousDetails^$pt^DR1^^V1")" \
    'setData {"Table1":{' '"BindKey":"AN_COURSE_DET.ASSESSMENT_LIST"' '"Datetime":"' '"AC_COMMENTS":"older"'
check "Load_AN hands the history and rows as XML" has "$(call "Load_AN^$pt^DR1^^V1")" \
    "createViewObj \"<NewDataSet>\\n  <Table>\\n    <PT_NO>$pt</PT_NO>" '<AC_COMMENTS>older</AC_COMMENTS>'
check "Editrow returns the user's rows" has "$(call "Editrow^$pt^DR1")" 'editrow [{' '"AC_COMMENTS":"first"'

call "SaveCourseDetails^$pt^DR1^EDIT" -d PrevOpnkey=V1 -d txtGravida=3 -d Itemslno="$slno" -d Collectiondate=2026-01-06 -d txtFooterComments=edited > /dev/null
check "SaveCourseDetails edit updates the history and the item row" has "$(call "FillCourseDetails^$pt^DR1^^V1")" \
    '"GRAVIDA":"3"' '"AC_COLLDATE":"2026-01-06"' '"AC_COMMENTS":"edited"'
call "SaveCourseDetails^$pt^DR1^INSERT" -d PrevOpnkey=V1 -d txtGravida=4 -d Collectiondate=2026-02-02 > /dev/null
check "SaveCourseDetails INSERT replaces the history and adds a row" has "$(call "FillCourseDetails^$pt^DR1^^V1")" \
    '"GRAVIDA":"4"' '"AC_COLLDATE":"2026-02-02"' '"AC_COMMENTS":"edited"'
out=$(curl -s -b "$jar" "$base/src/Antenatalcourse.aspx?arrParam=SaveCourseDetails^$pt^DR1^EDIT" -d Mode=Referral)
check "SaveCourseDetails Mode=Referral answers bare JSON" test "${out%%,*}" = "[{\"PT_NO\":\"$pt\""

check "deleteRow returns the visit's other live rows" has "$(call "deleteRow^$pt^DR1" -d deletedslno="$slno" -d opnkey=V1)" \
    'deleterow [{' '"AC_COMMENTS":"second"'
check "FillCourseDetails hides the deleted row" lacks "$(call "FillCourseDetails^$pt^DR1^^V1")" '"AC_COMMENTS":"edited"'
check "the print view shows the deleted row, marked" has "$(call /AntenatalPrintView "FillCourseDetails^$pt^DR1^^V1")" \
    '"AC_COMMENTS":"edited","USER_CD":"DR1","DATETIME":"' '"DELETED":"1"'

out=$(curl -s -b "$jar" -w '%{http_code}' "$base/src/Antenatalcourse.aspx?arrParam=NoSuchCall^$pt")
check "an unknown call answers an empty body" test "$out" = 200
out=$(curl -s -b "$jar" -w '%{http_code}' "$base/src/Antenatalcourse.aspx?arrParam=addRow^$pt^DR1" -d txtfooterBP=$(printf '9%.0s' $(seq 60)))
check "a call the procedures refuse ends in a SqlException" has "$out" 'SqlException' 'Data too long'
check "a call the procedures refuse answers HTTP 500" test "${out: -3}" = 500

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
