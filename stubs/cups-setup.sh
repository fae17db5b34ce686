#!/usr/bin/env bash
# The printer stand-in: Debian CUPS with printer-driver-cups-pdf. Starts cupsd when it is not running
# and sets up two cups-pdf queues: MivolixPDF (a MIVOLIX model, as the print destination lists only
# those, with a Duplex option) and PlainPDF (the stock model). Printed pages land in ~/PDF as PDFs.
lpstat -r 2>/dev/null | grep -q "is running" || cupsd
until lpstat -r 2>/dev/null | grep -q "is running"; do sleep 0.5; done
sed -e 's/^\*NickName:.*/*NickName: "MIVOLIX CUPS-PDF Printer"/' \
    -e 's/^\*OpenUI \*PageSize\/Page Size: PickOne/*OpenUI *Duplex\/Double-Sided Printing: PickOne\n*DefaultDuplex: None\n*Duplex None\/Off: ""\n*Duplex DuplexNoTumble\/Long Edge: ""\n*Duplex DuplexTumble\/Short Edge: ""\n*CloseUI: *Duplex\n&/' \
    /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd > /tmp/mivolix-cups-pdf.ppd
lpadmin -p MivolixPDF -E -v cups-pdf:/ -P /tmp/mivolix-cups-pdf.ppd -o Duplex-default=None 2>/dev/null
lpadmin -p PlainPDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
exit 0
