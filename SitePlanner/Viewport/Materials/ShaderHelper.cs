/*
 * Reads an embedded resource of this assembly fully into a byte array, used here to supply
 * compiled shader code.
 */
using SIMULTAN;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SitePlanner.Viewport.Materials
{
    public static class ShaderHelper
    {
        public static byte[] LoadShaderCode(string path)
        {
            // initializing the reader
            using (Stream st = typeof(ShaderHelper).Assembly.GetManifestResourceStream(path))
            {
                // GetManifestResourceStream returns null for an unknown name, so this turns that
                // into an exception naming the path.
                if (st == null)
                    throw new FileNotFoundException(string.Format(Lang.GEO_EXC_SHADER_RESOURCE_NOT_FOUND, path));

                using (var memoryStream = new MemoryStream())
                {
                    // Copying into a MemoryStream yields the whole resource as one array.
                    st.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
