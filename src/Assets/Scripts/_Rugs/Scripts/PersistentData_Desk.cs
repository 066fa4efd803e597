/*
 * Stores one save blob in a file under Unity's persistent data path and reads it back, reporting
 * each outcome both as a return code and through NotifySaveEvent. Save first asks Windows, through
 * kernel32's GetDiskFreeSpaceEx on the drive root of the save path, how much space is free. It
 * stops if the space does not exceed the payload size, and otherwise overwrites the file. Load
 * reads the whole file into a buffer kept between calls, which grows but never shrinks. A single
 * shared instance is reached through GetInstance.
 */
using UnityEngine;
using System;
using Rugs.XPlatform.PersistentData;
using System.Runtime.InteropServices;
using Rugs.XNet;

namespace Rugs.XPlatform.PersistentData {
public class PersistentData : PersistentDataBase{
	/// <summary>
	/// Created on the first GetInstance call and kept for the life of the process.
	/// </summary>
	private static PersistentData instance=null;

	/// <summary>
	/// Windows API that reports the bytes free to the caller, the total bytes and the total free
	/// bytes of a volume; SetLastError lets GetFreeSpace read the error code on failure.
	/// </summary>
	[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
	static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
	
	/// <summary>
	/// Fixed path: each Save replaces this file and each Load reads it.
	/// </summary>
	private string filename=Application.persistentDataPath+"/localSave.sav";
	/// <summary>
	/// Load buffer, reused between loads; it may be longer than the file last read.
	/// </summary>
	private byte[] data;

	private PersistentData(){
	}

	public static PersistentData GetInstance () {
		if(instance==null){
			instance=new PersistentData();
		}
		return instance;
	}
	
	public override Result.eReturnCode Save(byte[] data){
		UInt64 freeBytesAvail=0;
		UInt64 totalNumOfBytes=0;
		UInt64 totalNumOfFreeBytes=0;
		if(!GetFreeSpace(filename, ref freeBytesAvail, ref totalNumOfBytes, ref totalNumOfFreeBytes)){
			Result.LogOutput(Result.eLogType.kError, "Failed to retrieve Free Space!");
			NotifySaveEvent(SaveType.kErrorNotEnoughSpace, Result.eReturnCode.kFail);
			return Result.eReturnCode.kFail;
		}
		// Free space must be strictly greater than the payload, so a 1000-byte save with exactly
		// 1000 bytes free is refused.
		if(freeBytesAvail<=(ulong)data.Length){
			Result.LogOutput(Result.eLogType.kError, "kErrorNotEnoughSpace in PersistentData.Save ");
			NotifySaveEvent(SaveType.kErrorNotEnoughSpace, Result.eReturnCode.kFail);
			return Result.eReturnCode.kFail;
		}
		System.IO.FileStream fs = null;
		try{
			// FileMode.Create truncates an existing file, so the previous save is gone once this
			// succeeds, even if the write below then fails.
			fs=new System.IO.FileStream(filename, System.IO.FileMode.Create);
			if(fs==null){
				return Result.eReturnCode.kFail;
			}
		}catch (Exception e) {
			Result.LogOutput(Result.eLogType.kError, "Exception in PersistentData.Save " + e.ToString());
			
			if(fs!=null){
				fs.Close();
			}
			NotifySaveEvent(SaveType.kSave, Result.eReturnCode.kFail);
			return Result.eReturnCode.kFail;
		}
		try{
			fs.Write (data, 0, data.Length);
		}catch (Exception e) {
			Result.LogOutput(Result.eLogType.kError, "Exception in PersistentData.Save " + e.ToString());
			fs.Close();
			NotifySaveEvent(SaveType.kSave, Result.eReturnCode.kFail);
			return Result.eReturnCode.kFail;
		}
		fs.Close();
		NotifySaveEvent(SaveType.kSave, Result.eReturnCode.kOK);
		return Result.eReturnCode.kOK;
	}
	
	public override Result.eReturnCode Load(){
		System.IO.FileStream fs = null;
		if(!System.IO.File.Exists(filename)){
			return Result.eReturnCode.kNotInit;
		}
		try{
			fs=new System.IO.FileStream(filename, System.IO.FileMode.Open);
			if(fs==null){
				return Result.eReturnCode.kFail;
			}
		}catch (Exception e) {
			Result.LogOutput(Result.eLogType.kError, "Exception in PersistentData.Load " + e.ToString());
			NotifySaveEvent(SaveType.kLoad, Result.eReturnCode.kNotInit);
			return Result.eReturnCode.kFail;
		}
		if(fs.Length<=0){
			fs.Close();
			NotifySaveEvent(SaveType.kLoad, Result.eReturnCode.kEmpty, data);
			return Result.eReturnCode.kEmpty;
		}
		// Example: with a 512-byte buffer, a 300-byte file reuses it, while an 800-byte file gets
		// a new 800-byte array.
		if (data == null || fs.Length > data.Length) {
			data = new byte[fs.Length];
		}
		try{
			// Read can return fewer bytes than asked, so the loop keeps reading until the file
			// length is reached or Read returns 0.
			int res=fs.Read (data, 0, (int)fs.Length);
			int curRes=res;
			while(res<fs.Length && res!=0){
				res=fs.Read (data, curRes, (int)fs.Length-res);
				curRes+=res;
			}
		}catch (Exception e) {
			Result.LogOutput(Result.eLogType.kError, "Exception (NotifySaveEvent as kCorruptFile) in PersistentData.Load " + e.ToString());
			NotifySaveEvent(SaveType.kCorruptFile, Result.eReturnCode.kFail);
			fs.Close();
			return Result.eReturnCode.kFail;
		}
		fs.Close();
		fs=null;
		NotifySaveEvent(SaveType.kLoad, Result.eReturnCode.kOK, data);
		return Result.eReturnCode.kOK;
	}
	
	private bool GetFreeSpace(string path, ref UInt64 freeBytesAvail, ref UInt64 totalNumOfBytes, ref UInt64 totalNumOfFreeBytes) {
		// Free space is queried for the drive root of the path, not for the file itself.
		if (!GetDiskFreeSpaceEx(System.IO.Path.GetPathRoot(path), out freeBytesAvail, out totalNumOfBytes, out totalNumOfFreeBytes)) {

			// The message comes from the last Win32 error code left by the failed call.
			Result.LogOutput(Result.eLogType.kError, "Error occurred: " + System.Runtime.InteropServices.Marshal.GetExceptionForHR(System.Runtime.InteropServices.Marshal.GetLastWin32Error()).Message);
			return false;
		}

		return true;
	}

}
}
