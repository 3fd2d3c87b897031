# Stand-in for the Windows domain sign-in: a local MIT Kerberos realm, so that
# integrated security gets a ticket for MSSQLSvc/localhost. Source it: . stubs/kerberos.sh
if ! command -v krb5kdc >/dev/null; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -yq krb5-kdc krb5-admin-server krb5-user >/dev/null
fi
d=${TMPDIR:-/tmp}/krb5-stub
mkdir -p $d
cat > $d/krb5.conf <<END
[libdefaults]
 default_realm = LOCAL
 rdns = false
 dns_canonicalize_hostname = false
[realms]
 LOCAL = {
  kdc = 127.0.0.1
  database_name = $d/principal
  key_stash_file = $d/stash
 }
END
export KRB5_CONFIG=$d/krb5.conf KRB5_KDC_PROFILE=$d/krb5.conf KRB5CCNAME=FILE:$d/ccache
if [ ! -f $d/principal ]; then
    kdb5_util create -s -P stub >/dev/null
    kadmin.local -q "addprinc -pw stub $(id -un)" >/dev/null
    kadmin.local -q "addprinc -randkey MSSQLSvc/localhost" >/dev/null
fi
# A KDC that is still ending after a stop does not answer: wait for it, then start a new one.
for try in 1 2 3 4 5 6 7 8 9 10; do
    pgrep -x krb5kdc >/dev/null || krb5kdc
    echo stub | kinit $(id -un) >/dev/null && break
    sleep 1
done
