#!/usr/bin/env python3
# Stand-in for the A9M2410 board's boot monitor, at the far end of the serial line: socat runs it
# with its standard input and output on the pseudo-terminal linked as COM1 (see stubs/start.sh).
# It starts silent at its prompt, as a board already booted, echoes what it receives and runs a
# line at CR or LF: printenv, setenv NAME [VALUE], saveenv, date MMDDhhmmYYYY.ss and reset. Like
# the board's S3C2410 UART driver, it ends each line it prints with LF then CR. Its prompt and
# startup text are the Prompt and Startup of src/EZTerm.ini. Its addresses are documentation ones:
# nothing is contacted.
import datetime
import os
import select
import sys
import time

PROMPT = "A9M2410> "
STARTUP = "Hit any key to stop autoboot: "
env = {"bootdelay": "3", "baudrate": "38400", "ethaddr": "00:04:f3:00:00:01",
       "ipaddr": "192.0.2.10", "netmask": "255.255.255.0", "serverip": "192.0.2.1",
       "DNS": "192.0.2.53", "DHCP": "0"}


def send(text):
    os.write(1, text.encode("latin-1"))


def say(line):
    send(line + "\n\r")


def key(timeout=None):
    """The next byte received, or None when the line stays silent for timeout seconds."""
    if timeout is not None and not select.select([0], [], [], timeout)[0]:
        return None
    b = os.read(0, 1)
    if not b:
        sys.exit(0)
    return b[0]


def reset():
    say("")
    say("A9M2410 boot monitor 1.0")
    say("DRAM:  64 MB")
    say("Flash: 32 MB")
    for left in range(int(env.get("bootdelay", "3")), 0, -1):
        send(("\b" if left < int(env.get("bootdelay", "3")) else STARTUP) + str(left))
        end = time.time() + 1
        while time.time() < end:
            if key(end - time.time()) is not None:
                say("")
                return
    say("")
    say("## Booting image at 0x30100000 ...")
    say("Linux booted.")


def run(line):
    words = line.split()
    if not words:
        return
    if words[0] == "printenv":
        for name, value in env.items():
            say(name + "=" + value)
        say("")
        say("Environment size: %d bytes" % sum(len(n) + len(v) + 2 for n, v in env.items()))
    elif words[0] == "setenv" and len(words) > 1:
        if len(words) > 2:
            env[words[1]] = " ".join(words[2:])
        else:
            env.pop(words[1], None)
    elif words[0] == "saveenv":
        say("Saving Environment to Flash...")
        say("Saved")
    elif words[0] == "date" and len(words) == 2:
        try:
            when = datetime.datetime.strptime(words[1], "%m%d%H%M%Y.%S")
            say(when.strftime("Date: %Y-%m-%d (%A)    Time: %H:%M:%S"))
        except ValueError:
            say("Usage: date [MMDDhhmm[[CC]YY][.ss]]")
    elif words[0] == "reset":
        say("resetting ...")
        reset()
    else:
        say("Unknown command '" + words[0] + "' - try 'help'")


line = ""
while True:
    b = key()
    if b in (10, 13):
        say("")
        run(line)
        line = ""
        send(PROMPT)
    elif b in (8, 127):
        if line:
            line = line[:-1]
            send("\b \b")
    else:
        line += chr(b)
        send(chr(b))
