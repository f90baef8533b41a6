# Test SMTP servers for the SelnoTia tests, on 127.0.0.1 (Debian's python3-aiosmtpd).
# Arguments: maildir port slowport. aiosmtpd's Mailbox handler keeps what arrives in the Maildir;
# recipients starting with "refused" are refused; on the slow port EHLO answers after 4 seconds.
import asyncio
import sys
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox


class Handler(Mailbox):
    def __init__(self, mail_dir, delay):
        super().__init__(mail_dir)
        self.delay = delay

    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        if address.startswith("refused"):
            return "550 5.1.1 No such user"
        envelope.rcpt_tos.append(address)
        return "250 OK"

    async def handle_EHLO(self, server, session, envelope, hostname, responses):
        await asyncio.sleep(self.delay)
        session.host_name = hostname
        return responses


for port, delay in ((int(sys.argv[2]), 0), (int(sys.argv[3]), 4)):
    Controller(Handler(sys.argv[1], delay), hostname="127.0.0.1", port=port).start()
print("ready", flush=True)
sys.stdin.read()
