/*
 * Converts BouncyCastle RSA key parameters into serializable structs of byte arrays, and turns
 * those structs into BinaryFormatter bytes and back. On saving, getCipherPublicKey or
 * getCipherPrivateKey copies the key into a struct, which is then serialized. On loading, the
 * bytes are deserialized into a struct under CipherKeyBinder, and the recreate methods rebuild the
 * key parameters from it. Each number is stored in BouncyCastle's signed big-endian byte form and
 * rebuilt with the matching BigInteger constructor, so both directions pair up.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;

namespace SerialObj
{
    public class SObj
    {
        /// <summary>
        /// Holds every CRT component of an RSA private key, each as the bytes
        /// BigInteger.ToByteArray produces.
        /// </summary>
        [Serializable]
        public struct CipherPrivateKey
        {
            public byte[] modulus;
            public byte[] publicExponent;
            public byte[] privateExponent;
            public byte[] p;
            public byte[] q;
            public byte[] dP;
            public byte[] dQ;
            public byte[] qInv;
        }

        [Serializable]
        public struct CipherPublicKey
        {
            /// <summary>
            /// getCipherPublicKey never sets this, so serialized public keys carry false here, and
            /// recreateASymCipherPublicKey passes it on as the key's private flag.
            /// </summary>
            public bool isPrivate;
            public byte[] modulus;
            public byte[] exponent;
        }

        sealed class CipherKeyBinder : SerializationBinder
        {
            /// <summary>
            /// Matches only the full names of the two key structs and ignores the assembly name.
            /// Any other type named in the data stops deserialization with a
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(CipherPublicKey).FullName)
                    return typeof(CipherPublicKey);
                if (typeName == typeof(CipherPrivateKey).FullName)
                    return typeof(CipherPrivateKey);

                throw new SerializationException("Unexpected type in key data: " + typeName);
            }
        }

        CipherPublicKey getCipherPublicKey(RsaKeyParameters cPublic)
        {
            CipherPublicKey cPub = new CipherPublicKey();
            cPub.modulus = cPublic.Modulus.ToByteArray();
            cPub.exponent = cPublic.Exponent.ToByteArray();

            return cPub;
        }

        CipherPrivateKey getCipherPrivateKey(RsaPrivateCrtKeyParameters cPrivate)
        {
            CipherPrivateKey cPub = new CipherPrivateKey();
            cPub.dP = cPrivate.DP.ToByteArray();
            cPub.dQ = cPrivate.DQ.ToByteArray();
            cPub.modulus = cPrivate.Modulus.ToByteArray();
            cPub.p = cPrivate.P.ToByteArray();
            cPub.privateExponent = cPrivate.Exponent.ToByteArray();
            cPub.publicExponent = cPrivate.PublicExponent.ToByteArray();
            cPub.q = cPrivate.Q.ToByteArray();
            cPub.qInv = cPrivate.QInv.ToByteArray();

            return cPub;
        }
        /// <summary>
        /// Fills cprv with the struct form of the key as a second result and returns the serialized
        /// bytes of that same struct, which getPrivateCipher reads back.
        /// </summary>
        public byte[] getPriviateKeyBytes(RsaPrivateCrtKeyParameters kp_private, ref CipherPrivateKey cprv)
        {
            cprv = getCipherPrivateKey(kp_private);

            MemoryStream stream = new MemoryStream();
            BinaryFormatter binform = new BinaryFormatter();

            binform.Serialize(stream, cprv);

            byte[] sprv = stream.ToArray();

            return sprv;
        }

        public byte[] getPublicKeyBytes(RsaKeyParameters kp_public, ref CipherPublicKey cpub)
        {
            cpub = getCipherPublicKey(kp_public);

            MemoryStream stream = new MemoryStream();
            BinaryFormatter binform = new BinaryFormatter();

            binform.Serialize(stream, cpub);

            byte[] spub = stream.ToArray();

            return spub;
        }
        public CipherPublicKey getPublicCipher(byte[] byPublicKeyBytes)
        {
            MemoryStream stream = new MemoryStream();
            BinaryFormatter binform = new BinaryFormatter();
            binform.Binder = new CipherKeyBinder();

            stream.Write(byPublicKeyBytes, 0, byPublicKeyBytes.Length);
            // Writing leaves the position at the end of the data, so the stream is rewound before
            // Deserialize reads it.
            stream.Seek(0, SeekOrigin.Begin);

            // The binder admits both key structs, so bytes holding a private key get past it and
            // then fail this unboxing cast with an InvalidCastException.
            CipherPublicKey cpub = (CipherPublicKey)binform.Deserialize(stream);

            return cpub;
        }

        public CipherPrivateKey getPrivateCipher(byte[] byPrivateKeyBytes)
        {
            MemoryStream stream = new MemoryStream();
            BinaryFormatter binform = new BinaryFormatter();
            binform.Binder = new CipherKeyBinder();

            stream.Write(byPrivateKeyBytes, 0, byPrivateKeyBytes.Length);
            stream.Seek(0, SeekOrigin.Begin);

            CipherPrivateKey cprv = (CipherPrivateKey)binform.Deserialize(stream);

            return cprv;
        }

        public RsaKeyParameters recreateASymCipherPublicKey(CipherPublicKey cPublicKey)
        {
            // The byte[] constructor reads the bytes as signed big-endian, matching ToByteArray.
            // For example, a modulus whose top bit is set was stored with a leading zero byte and
            // comes back positive.
            RsaKeyParameters kp_recreate_public = new RsaKeyParameters(cPublicKey.isPrivate, new BigInteger(cPublicKey.modulus), new BigInteger(cPublicKey.exponent));

            return kp_recreate_public;
        }
        
        public RsaPrivateCrtKeyParameters recreateASymCipherPrivateKey(CipherPrivateKey cPrivateKey)
        {            
            // The struct declares its fields in a different order from the constructor, so each
            // field is placed by name into its position: modulus, public exponent, private
            // exponent, p, q, dP, dQ, qInv.
            RsaPrivateCrtKeyParameters kp_recreate_private = new RsaPrivateCrtKeyParameters(new BigInteger(cPrivateKey.modulus), new BigInteger(cPrivateKey.publicExponent), new BigInteger(cPrivateKey.privateExponent), new BigInteger(cPrivateKey.p), new BigInteger(cPrivateKey.q), new BigInteger(cPrivateKey.dP), new BigInteger(cPrivateKey.dQ), new BigInteger(cPrivateKey.qInv));

            return kp_recreate_private;
        }
    }
}
