#!/bin/sh
# Stand-in for the game, which is not rebuilt here: it stays alive a short while and exits, so the
# launcher sees it running and then stopped. It writes no shared memory: under Mono no other process would see it.
sleep 20
