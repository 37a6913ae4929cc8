/*
 * Forwards each of its five methods, with arguments unchanged, to one TSTConverterImp and returns
 * that result, so the meaning of each int return is defined by the Imp.
 */
using System;
using System.Runtime.InteropServices;


namespace com.renterix
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("b3f28b43-56dc-11dc-93de-00037af116c5")]
	public class TSTConverter: ITSTConverter{
		
			private TSTConverterImp tstConverter = new TSTConverterImp();

			public int FromBase64FromFileToFile(String source, String destination) 
			{
				return tstConverter.FromBase64FromFileToFile(source, destination);
			}
			
			public int FromBase64ToFile(String content, String path) 
			{
				return tstConverter.FromBase64ToFile(content, path);
			}
		
			
			/// <summary>
			/// The argument order, hash first and then pathFile, matches the Imp call exactly.
			/// </summary>
			public String GetHash(String hash, String pathFile) 
			{
				return tstConverter.GetHash(hash, pathFile);
			}
			
			public String ToBase64FromFile(String path) 
			{
				return tstConverter.ToBase64FromFile(path);
			}

			public int ToBase64FromFileToFile(String source, String destination) 
			{
				return tstConverter.ToBase64FromFileToFile(source, destination);
			}

		
		
	 }
}
