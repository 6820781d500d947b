#!/bin/sh
# Writes the placeholder textures under src/Content (ImageMagick). Each is a flat colour, as large
# as every source rectangle the code cuts from it; overlays drawn over other layers are transparent.
set -e
cd "$(dirname "$0")/../src/Content"
flat() { convert -define png:exclude-chunks=date,time -size "$2" "xc:$3" "PNG32:$1.png"; }
flat gfx/loading 256x64 '#808080'
flat gfx/zalnorelLogo 512x256 '#d0d0d0'
flat gfx/ui_mainMenu 1280x720 none
flat gfx/ui_barsMainBG 1280x720 none
flat gfx/ui_startMenu 1280x720 none
flat gfx/ui_zalnorelGames 1280x720 '#202020'
flat gfx/round_rect 240x240 white
flat gfx/circle 600x600 white
flat gfx/ultIcons 200x600 '#a0a0e0'
flat gfx/credits 600x1200 '#505050'
flat gfx/fireball_atlas 1024x1024 '#ff8020'
flat gfx/ninjaStar 408x274 '#b0b0b0'
flat gfx/alienBall 512x512 '#40d040'
flat gfx/ko_flash 640x540 white
flat ground 512x512 '#707060'
# The buy screen: a panel in the middle, the rest shows the screen under it.
convert -define png:exclude-chunks=date,time -size 1280x720 xc:none -fill '#203050' -draw 'rectangle 360,160 919,659' PNG32:gfx/ui_buyMe.png
# Character select: the screen (y < 720) and, below it, the two 138-px cursor frames.
for f in ui_charSelect:#202a40 ui_charSelect_trial:#302a30; do
  convert -define png:exclude-chunks=date,time -size 1280x862 xc:none -fill "${f#*:}" -draw 'rectangle 0,0 1279,719' \
    -fill none -stroke white -strokewidth 6 -draw 'rectangle 7,727 138,858' -draw 'rectangle 153,727 284,858' \
    "PNG32:gfx/${f%%:*}.png"
done
# Life bar sheet: bar frame (y 0-48), health strip (y 50-84), round-win marks (y 86-119), ultimate dial (y 124-225).
convert -define png:exclude-chunks=date,time -size 412x226 xc:none -fill '#303030' -draw 'rectangle 0,0 411,48' -fill '#f0d020' -draw 'rectangle 0,50 411,84' \
  -fill '#e08020' -draw 'rectangle 0,86 411,119' -fill '#606060' -draw 'rectangle 0,124 101,225' PNG32:gfx/lifebar.png
