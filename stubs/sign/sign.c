/*
 * Stand-in for the signing library sign.dll, which is not available here.
 * Built on OpenSSL's libcrypto into a shared object named sign.dll, it offers only the
 * functions that the project calls. Each returns 0 on success and non-zero on failure.
 */
#include <string.h>
#include <openssl/bio.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/pkcs12.h>
#include <openssl/pkcs7.h>
#include <openssl/x509.h>

static EVP_PKEY *key;
static X509 *cert;
static X509_STORE *store;

/* Loads the signing key and certificate from a PKCS#12 file. */
int sign_initialize(const char *certFile, const char *password, int ret)
{
    EVP_PKEY *k = NULL;
    X509 *c = NULL;
    FILE *f = fopen(certFile, "rb");
    if (f == NULL)
        return 1;
    PKCS12 *p12 = d2i_PKCS12_fp(f, NULL);
    fclose(f);
    if (p12 == NULL)
        return 2;
    int ok = PKCS12_parse(p12, password, &k, &c, NULL);
    PKCS12_free(p12);
    if (!ok || k == NULL || c == NULL)
        return 3;
    EVP_PKEY_free(key);
    X509_free(cert);
    key = k;
    cert = c;
    return 0;
}

/* Writes the loaded certificate's subject DN, at most len-1 bytes and a NUL. */
int sign_getdn(char *dn, int len)
{
    if (cert == NULL || len < 1)
        return 1;
    X509_NAME_oneline(X509_get_subject_name(cert), dn, len);
    return 0;
}

/* Adds a CA certificate, DER or PEM, to the store that verification trusts. */
int sign_importCAcert(const char *certFile)
{
    BIO *in = BIO_new_file(certFile, "rb");
    if (in == NULL)
        return 1;
    X509 *ca = PEM_read_bio_X509(in, NULL, NULL, NULL);
    if (ca == NULL)
    {
        BIO_reset(in);
        ca = d2i_X509_bio(in, NULL);
    }
    BIO_free(in);
    if (ca == NULL)
        return 2;
    if (store == NULL)
        store = X509_STORE_new();
    int ok = X509_STORE_add_cert(store, ca);
    X509_free(ca);
    return ok ? 0 : 3;
}

/* Detached PKCS#7 signature of the first srcLen bytes of src, base64 on one line. */
int sign_detachsign(const char *src, int srcLen, int temp, char *signBuf, int bufLen)
{
    if (key == NULL)
        return 1;
    BIO *data = BIO_new_mem_buf(src, srcLen);
    PKCS7 *p7 = PKCS7_sign(cert, key, NULL, data, PKCS7_DETACHED | PKCS7_BINARY | PKCS7_NOSMIMECAP);
    BIO_free(data);
    if (p7 == NULL)
        return 2;
    unsigned char *der = NULL;
    int derLen = i2d_PKCS7(p7, &der);
    PKCS7_free(p7);
    if (derLen <= 0)
        return 3;
    int ret = 4;
    if (4 * ((derLen + 2) / 3) < bufLen)
    {
        EVP_EncodeBlock((unsigned char *)signBuf, der, derLen);
        ret = 0;
    }
    OPENSSL_free(der);
    return ret;
}

/* Checks a base64 detached PKCS#7 signature over orig against the imported CA certificates. */
int sign_detachverify(const unsigned char *orig, int origLen, const unsigned char *sign, int signLen,
                      const char *temp, int temp1, const char *temp2, int temp3)
{
    if (store == NULL || signLen <= 0)
        return 1;
    unsigned char *der = OPENSSL_malloc(signLen);
    int derLen = EVP_DecodeBlock(der, sign, signLen);
    if (derLen <= 0)
    {
        OPENSSL_free(der);
        return 2;
    }
    while (signLen > 0 && sign[signLen - 1] == '=')
    {
        signLen--;
        derLen--;
    }
    const unsigned char *p = der;
    PKCS7 *p7 = d2i_PKCS7(NULL, &p, derLen);
    OPENSSL_free(der);
    if (p7 == NULL)
        return 3;
    BIO *data = BIO_new_mem_buf(orig, origLen);
    int ok = PKCS7_verify(p7, NULL, store, data, NULL, PKCS7_BINARY);
    BIO_free(data);
    PKCS7_free(p7);
    return ok == 1 ? 0 : 4;
}
