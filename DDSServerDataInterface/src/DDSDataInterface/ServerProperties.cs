/*
 * Changes the stored maintenance password for this server instance. SetServerProperty splits its
 * parameter text on newlines and, for the SETPWD property (case-insensitive), passes the pieces to
 * SetPassword. SetPassword needs exactly two pieces, the current and the new password. The current
 * one is hashed and compared with the APW value read from the instance's key under HKLM. Only on a
 * match, and if the new password has at least 8 characters, is the new password's hash written
 * back to APW.
 */
using System;
using System.Text;
using Microsoft.Win32;
using CHServices;
using DDSErrorLib;
using WelbeTix;

namespace DDSDataInterface
{
    public static class ServerProperties
    {
        #region Members

        private static LBLogger _log = new LBLogger("ServerProperties");

        #endregion

        public static DDSErrorLib.DDSErrors.DDSERROR SetServerProperty(string propertyName, string propertyParams)
        {
            // Starts as FAIL, so an unknown property name or any exception returns FAIL;
            // exceptions rethrown by SetPassword and the registry helpers are logged here.
            DDSErrorLib.DDSErrors.DDSERROR retcode = DDSErrorLib.DDSErrors.DDSERROR.FAIL;

            try
            {
                char[] TrimSeparator = { '\n' };
                string[] parameters;

                // Splits on '\n' only: "old\nnew" gives {"old", "new"}, while a trailing newline
                // adds an empty third piece and SetPassword returns INVALID_POST_PARAMETERS.
                parameters = propertyParams.Split(TrimSeparator);

                //SETPWD
                if (String.Compare(propertyName, "SETPWD", true) == 0)
                {
                    retcode = SetPassword(parameters);
                }
            }
            catch(Exception e)
            {
                _log.LogException( e );
            }

            return retcode;
        }

        /// <summary>
        /// Change the dds maintenance password
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static DDSErrorLib.DDSErrors.DDSERROR SetPassword(string[] parameters)
        {
            DDSErrorLib.DDSErrors.DDSERROR retcode = DDSErrorLib.DDSErrors.DDSERROR.FAIL;

            if (parameters.Length == 2)
            {
                // The assignment inside the condition means a wrong current password returns
                // INVALID_CREDENTIALS.
                if ((retcode = ValidateCurrentPassword( parameters[0] )) == DDSErrorLib.DDSErrors.DDSERROR.SUCCESS)
                {
                    // Fewer than 8 characters returns INVALID_PASSWORD_LENGTH without opening the
                    // registry.
                    if (parameters[1].Length >= 8)
                    {
                        RegistryKey key = null;

                        try
                        {
                            string registryPath = ServerInstanceInfo.InstanceRegistryKey;

                            // Opened writable because APW is overwritten below.
                            key = Registry.LocalMachine.OpenSubKey(registryPath, true);

                            StringBuilder sbNewPassHash = new StringBuilder();
                            CHGenerator generator = new CHGenerator();
                            // The new password is hashed and rendered to text exactly as
                            // ValidateCurrentPassword does, so stored and computed values compare
                            // as strings.
                            byte[] byaPass = System.Text.Encoding.ASCII.GetBytes(parameters[1]);
                            UInt32[] uiaHashDigest = new UInt32[6];

                            generator.GenerateCryptohash(byaPass, uiaHashDigest);
                            generator.ConvertHashToString(uiaHashDigest, sbNewPassHash, false);

                            string sAPW = sbNewPassHash.ToString();
                            // retcode still holds SUCCESS from validation, so a completed write
                            // returns SUCCESS.
                            key.SetValue("APW", sAPW);

                        }
                        catch (Exception eReg)
                        {
                            throw eReg;
                        }
                        finally
                        {
                            // Closes the key whether or not the write succeeded.
                            if (key != null)
                            {
                                key.Close();
                                key = null;
                            }
                        }
                    }
                    else
                    {
                        retcode = DDSErrorLib.DDSErrors.DDSERROR.INVALID_PASSWORD_LENGTH;
                    }
                }
            }
            else
            {
                retcode = DDSErrorLib.DDSErrors.DDSERROR.INVALID_POST_PARAMETERS;
            }


            return retcode;
        }


        private static DDSErrorLib.DDSErrors.DDSERROR ValidateCurrentPassword(string currentPassword)
        {
            // Errors reading the stored hash propagate to the caller.
            string currentPasswordHash = ServerProperties.GetCurrentPasswordHash();

            StringBuilder sbCurrentPassHash = new StringBuilder();
            CHGenerator generator = new CHGenerator();
            byte[] byaPass = System.Text.Encoding.ASCII.GetBytes(currentPassword);
            UInt32[] uiaHashDigest = new UInt32[6];

            generator.GenerateCryptohash(byaPass, uiaHashDigest);
            generator.ConvertHashToString(uiaHashDigest, sbCurrentPassHash, false);

            string computedHash = sbCurrentPassHash.ToString();

            // Case-sensitive ordinal comparison of the two rendered hashes.
            if (computedHash == currentPasswordHash)
            {
                return DDSErrorLib.DDSErrors.DDSERROR.SUCCESS;
            }
            else
            {
                return DDSErrorLib.DDSErrors.DDSERROR.INVALID_CREDENTIALS;
            }
        }

        /// <summary>
        /// Reads the APW value from the instance's registry key and returns it as text; read errors
        /// are rethrown.
        /// </summary>
        public static string GetCurrentPasswordHash()
        {
            string lastKnownPasswordHash = null;
            RegistryKey key = null;
            try
            {
                string registryPath = ServerInstanceInfo.InstanceRegistryKey;
                Object val = "";
                
                // Opened read-only; only the value is read.
                key = Registry.LocalMachine.OpenSubKey(registryPath, false);

                val = key.GetValue("APW");
                
                lastKnownPasswordHash = val.ToString();
            }
            catch (Exception e1)
            {
                throw e1;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            return lastKnownPasswordHash;
        }
    }
}
