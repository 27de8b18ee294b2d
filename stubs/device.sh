#!/usr/bin/env bash
# Stand-in for the development unit's side of FragmentChecker: writes one heap record into shared
# memory channel 13, the file smem13 in CTR_HIO_DIR (default the temp folder), after the last one.
#   device.sh add HEAP ADDRESS SIZE FILE ROW ALIGN INDEX   a block was allocated (ADDRESS: 8 hex digits)
#   device.sh del HEAP INDEX                               the block with that line index was freed
set -e
file="${CTR_HIO_DIR:-${TMPDIR:-/tmp}}/smem13"
case "$1" in
	add) record="FCA $2 $3 $4 $5 $6 $7 $8" ;;
	del) record="FCD $2 $3" ;;
	*) sed -n 4,5p "$0" >&2; exit 2 ;;
esac
[ -f "$file" ] || head -c 65536 /dev/zero > "$file"
# Unwritten memory is 0, so the next record starts at the first 0 byte.
end=$(tr -d '\000' < "$file" | wc -c)
printf '%s\n' "$record" | dd of="$file" bs=1 seek="$end" conv=notrunc status=none
