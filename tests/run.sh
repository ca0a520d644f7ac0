#!/usr/bin/env bash
# Builds the program and the GitHub stand-in, runs each command as a user would, and counts the checks.
cd "$(dirname "$0")/.." || exit 1
dotnet build src/trainer.csproj -nologo -v q || exit 1
dotnet build stubs/GitHubReleases.csproj -nologo -v q || exit 1
trainer=src/bin/Debug/net48/trainer.exe
work=$(mktemp -d)
printf 'stand-in payload\n' > "$work/trainer-3.26.exe"
passed=0 failed=0

# check NAME EXIT TEXT COMMAND...: passes when the command exits EXIT and prints TEXT.
check() {
    local name=$1 expected=$2 text=$3 output code
    shift 3
    output=$("$@" 2>&1)
    code=$?
    if [ "$code" -eq "$expected" ] && grep -qF -- "$text" <<<"$output"; then
        passed=$((passed + 1)); echo "ok: $name"
    else
        failed=$((failed + 1)); echo "FAIL: $name (exit $code)"; echo "$output"
    fi
}

# Sets port to one where nothing listens on 127.0.0.1.
free_port() {
    port=$((20000 + RANDOM % 20000))
    while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((port + 1)); done
}

# github_check NAME TAG EXIT TEXT: publishes TAG on the stand-in and runs the online check against it.
github_check() {
    free_port
    mono stubs/bin/Debug/net48/GitHubReleases.exe "$port" "$2" "$work/trainer-3.26.exe" &
    local stand_in=$! tries=0
    until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null || [ $tries -ge 50 ]; do sleep 0.2; tries=$((tries + 1)); done
    TRAINER_GITHUB_API=http://127.0.0.1:$port check "$1" "$3" "$4" mono "$trainer" --github-check
    kill "$stand_in"; wait "$stand_in" 2>/dev/null
}

check "updater self-test" 0 "UPDATER_SELF_TEST_OK" mono "$trainer" --updater-self-test
check "no argument prints the usage" 2 "Usage: trainer.exe" mono "$trainer"
github_check "newer signed release" v3.26 0 "GITHUB_CHECK_OK: signed v3.26"
github_check "release of the running version" v3.25 0 "GITHUB_CHECK_OK: no newer published release"
free_port
TRAINER_GITHUB_API=http://127.0.0.1:$port check "no API listening" 1 "Exception" mono "$trainer" --github-check
rm -rf "$work"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
