/*
 * Wraps a given identity as an IPrincipal whose role check accepts only the exact role name
 * "Employee".
 */
using System;
using System.Security.Principal;

namespace DDSClientServices
{
    public class CustomPrincipal : IPrincipal
    {
        private IIdentity _identity;

        public CustomPrincipal(IIdentity identity)
	    {
	        _identity = identity;
	    }

        public IIdentity Identity
        {
            get
            {
                return _identity;
            }
        }

        /// <summary>
        /// String.Equals here is ordinal and case-sensitive, so "employee" or null gives false.
        /// </summary>
        public bool IsInRole(string role)
        {
            bool bRes = false;
            
            if (String.Equals("Employee", role))
            {
                bRes = true;
            }
 
            return bRes;
        }
    }
}
