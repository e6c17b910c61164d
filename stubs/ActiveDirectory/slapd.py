#!/usr/bin/env python3
# Stand-in for Active Directory's LDAP service, as eewiz2 reaches it through System.DirectoryServices (under Mono
# over LDAP): starts Debian's slapd on 127.0.0.1 with a private configuration and database under DIR, holding the
# users of directory.xml (the file-based engine's users) below dc=landetro,dc=test with the attributes eewiz2 reads
# (ad.schema adds those OpenLDAP lacks). Usage: slapd.py [DIR [PORT]] (default /tmp/eewiz2-slapd, 10389);
# stop it with kill $(cat DIR/slapd.pid).
import base64, os, shutil, subprocess, sys, uuid
import xml.etree.ElementTree as ET

HERE = os.path.dirname(os.path.abspath(__file__))
SUFFIX = "dc=landetro,dc=test"


def ldif(path):
	"""The LDIF of the directory file's users: cn = display name under cn=Users, objectGUID the GUID's bytes."""
	root = ET.parse(path).getroot()
	servers = dict((l.get("email"), l.get("server")) for l in root.findall("ExchangeLocation") if l.get("email"))
	out = ["dn: " + SUFFIX, "objectClass: dcObject", "objectClass: organization", "dc: landetro", "o: " + root.get("domain"), "",
		"dn: cn=Users," + SUFFIX, "objectClass: container", "cn: Users", ""]
	for user in root.findall("User"):
		name, account, mail = user.get("displayName"), user.get("account"), user.get("mail")
		out += ["dn: cn=%s,cn=Users,%s" % (name, SUFFIX), "objectClass: inetOrgPerson", "objectClass: adUser",
			"cn: " + name, "sn: " + name.split()[-1], "displayName: " + name, "uid: " + account,
			"objectGUID:: " + base64.b64encode(uuid.UUID(user.get("guid")).bytes_le).decode()]
		if mail:
			server = servers.get(mail, root.get("exchangeServer"))
			out += ["mail: " + mail, "mailNickname: " + account,
				"msExchHomeServerName: /o=%s/ou=First Administrative Group/cn=Configuration/cn=Servers/cn=%s" % (root.get("domain"), server)]
		out.append("")
	return "\n".join(out)


def main():
	work = os.path.abspath(sys.argv[1] if len(sys.argv) > 1 else "/tmp/eewiz2-slapd")
	port = sys.argv[2] if len(sys.argv) > 2 else "10389"
	shutil.rmtree(work, ignore_errors=True)
	os.makedirs(os.path.join(work, "db"))
	conf = os.path.join(work, "slapd.conf")
	with open(conf, "w") as f:
		f.write("\n".join(["include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema",
			"include /etc/ldap/schema/inetorgperson.schema", "include " + os.path.join(HERE, "ad.schema"),
			"pidfile " + os.path.join(work, "slapd.pid"), "modulepath /usr/lib/ldap", "moduleload back_mdb",
			"database mdb", "suffix " + SUFFIX, "directory " + os.path.join(work, "db"), "maxsize 10485760",
			"access to * by * read", ""]))
	with open(os.path.join(work, "users.ldif"), "w") as f:
		f.write(ldif(os.path.join(HERE, "directory.xml")))
	subprocess.check_call(["/usr/sbin/slapadd", "-q", "-f", conf, "-l", os.path.join(work, "users.ldif")])
	subprocess.check_call(["/usr/sbin/slapd", "-f", conf, "-h", "ldap://127.0.0.1:%s/" % port])


if __name__ == "__main__":
	main()
