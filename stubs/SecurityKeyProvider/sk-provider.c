/*
 * Stand-in for a FIDO2 security key on the enrolment side: an OpenSSH SecurityKeyProvider that ssh-keygen loads
 * (SSH_SK_PROVIDER or -w) for "ssh-keygen -t ecdsa-sk" and "-t ed25519-sk". It makes the credential in software:
 * a P-256 or Ed25519 key pair whose key handle is the algorithm's number and the private key (no authenticator can
 * be had here), so the tests' software authenticator can sign with the key that a key file names. Signing and resident
 * keys are not offered.
 * Build: cc -shared -fPIC -o sk-provider.so sk-provider.c -lcrypto
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/core_names.h>
#include <openssl/evp.h>

#define SSH_SK_VERSION_MAJOR 0x000a0000
#define SSH_SK_ECDSA 0x00
#define SSH_SK_ED25519 0x01
#define SSH_SK_ERR_GENERAL -1
#define SSH_SK_ERR_UNSUPPORTED -2

struct sk_enroll_response {
	uint8_t flags;
	uint8_t *public_key;
	size_t public_key_len;
	uint8_t *key_handle;
	size_t key_handle_len;
	uint8_t *signature;
	size_t signature_len;
	uint8_t *attestation_cert;
	size_t attestation_cert_len;
	uint8_t *authdata;
	size_t authdata_len;
};

struct sk_sign_response;
struct sk_resident_key;
struct sk_option;

uint32_t sk_api_version(void)
{
	return SSH_SK_VERSION_MAJOR;
}

int sk_enroll(uint32_t alg, const uint8_t *challenge, size_t challenge_len, const char *application, uint8_t flags,
	const char *pin, struct sk_option **options, struct sk_enroll_response **enroll_response)
{
	struct sk_enroll_response *response;
	EVP_PKEY *key;
	BIGNUM *d = NULL;
	int ok;

	if (alg == SSH_SK_ECDSA)
		key = EVP_PKEY_Q_keygen(NULL, NULL, "EC", "P-256");
	else if (alg == SSH_SK_ED25519)
		key = EVP_PKEY_Q_keygen(NULL, NULL, "ED25519");
	else
		return SSH_SK_ERR_UNSUPPORTED;
	if (key == NULL || (response = calloc(1, sizeof(*response))) == NULL)
		return SSH_SK_ERR_GENERAL;

	response->flags = flags;
	response->key_handle_len = 33;
	response->key_handle = calloc(1, 33);
	response->key_handle[0] = alg;
	response->public_key_len = alg == SSH_SK_ECDSA ? 65 : 32;
	response->public_key = calloc(1, response->public_key_len);
	if (alg == SSH_SK_ECDSA) {
		/* the uncompressed point, and the private scalar in 32 big-endian bytes */
		ok = EVP_PKEY_get_octet_string_param(key, OSSL_PKEY_PARAM_ENCODED_PUBLIC_KEY, response->public_key,
				response->public_key_len, &response->public_key_len) == 1
			&& EVP_PKEY_get_bn_param(key, OSSL_PKEY_PARAM_PRIV_KEY, &d) == 1
			&& BN_bn2binpad(d, response->key_handle + 1, 32) == 32;
		BN_free(d);
	} else {
		size_t length = 32;
		ok = EVP_PKEY_get_raw_public_key(key, response->public_key, &response->public_key_len) == 1
			&& EVP_PKEY_get_raw_private_key(key, response->key_handle + 1, &length) == 1;
	}
	EVP_PKEY_free(key);
	if (!ok) {
		free(response->public_key);
		free(response->key_handle);
		free(response);
		return SSH_SK_ERR_GENERAL;
	}
	*enroll_response = response;
	return 0;
}

int sk_sign(uint32_t alg, const uint8_t *data, size_t data_len, const char *application, const uint8_t *key_handle,
	size_t key_handle_len, uint8_t flags, const char *pin, struct sk_option **options,
	struct sk_sign_response **sign_response)
{
	return SSH_SK_ERR_UNSUPPORTED;
}

int sk_load_resident_keys(const char *pin, struct sk_option **options, struct sk_resident_key ***rks, size_t *nrks)
{
	return SSH_SK_ERR_UNSUPPORTED;
}
