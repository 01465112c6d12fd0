using System;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// Attribute to include information about build
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
   public class BuildInfoAttribute : System.Attribute
    {
       /// <summary>
       /// Only the constructor assigns these fields, so the values are fixed for the life of the
       /// attribute; attribute arguments must be compile-time constants.
       /// </summary>
       private string _version;
       private string _svnCalveLor;
       private string _svnInstaller;
       
       /// <summary>Gets the version.</summary>
       /// <value>The version.</value>
       public string Version
       {
           // Returns exactly what was passed in, including null; no format is checked.
           get { return _version;}
       }

       /// <summary>
       /// Gets the calvelor revision.
       /// </summary>
       /// <value>The calvelor revision.</value>
       public string CalveLorRevision
       {
           get { return _svnCalveLor; }
       }
       
       /// <summary>
       /// Gets the installer revision.
       /// </summary>
       /// <value>The installer revision.</value>
       public string InstallerRevision
       {
           get { return _svnInstaller; }
       }

       /// <summary>
       /// Initializes a new instance of the <see cref="BuildInfoAttribute"/> class.
       /// </summary>
       /// <param name="version">The version.</param>
       /// <param name="svnCalveLor">The SVN calvelor.</param>
       /// <param name="svnInstaller">The SVN installer.</param>
       public BuildInfoAttribute(string version, string svnCalveLor, string svnInstaller)
        {
            // Values are stored unchecked, so null or empty strings are kept and later returned by
            // the getters as given.
            _version = version;
            _svnCalveLor = svnCalveLor;
            _svnInstaller = svnInstaller;
        }
    }
}
