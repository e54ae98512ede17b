/*
 * Static helpers that format a count of seconds as a zero-padded clock string, convert bytes to
 * and from a URL-safe Base64 variant, and read one length-prefixed record from the persistent save
 * file by its position.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Contains various utility functions that can be used throughout the gameplay code.
/// </summary>
public class Utility
{
    /// <summary>
    /// Returns a time formatted as HH:MM:SS based on input in seconds.
    /// </summary>
    /// <param name="_seconds">Input seconds</param>
    /// <returns>Formatted time string</returns>
    public static string SecondsToTimeString(float _seconds, bool _includeHours = true)
    {
        // Minutes and hours are whole counts, and the lower units are then reduced by what the
        // higher units took. For example, 3725 s gives 62 min and 1 h, then 5 s and 2 min, so the
        // result is "01:02:05".
        int mins = _seconds >= 60f ? Mathf.FloorToInt(_seconds / 60f) : 0;
        int hours = mins >= 60 ? Mathf.FloorToInt(mins / 60f) : 0;
        _seconds -= mins * 60;
        mins -= hours * 60;
        // Fractions are truncated, not rounded, so 59.9 s shows as 59 seconds.
        int roundedSeconds = Mathf.FloorToInt(_seconds);

        // Each part is padded to two digits, and larger values print in full. With _includeHours
        // false the hours are dropped rather than added to the minutes, so 3725 s gives "02:05".
        return (_includeHours ? "" + (hours < 10 ? "0" + hours : "" + hours) + ":" : "")
                            + (mins < 10 ? "0" + mins : "" + mins) + ":"
                            + (roundedSeconds < 10 ? "0" + roundedSeconds : "" + roundedSeconds);
    }

    /// <summary>
    /// Swaps the two URL-unsafe Base64 characters for '-' and '_'; any '=' padding stays in the
    /// output.
    /// </summary>
    public static string ToUrlSafeBase64( byte[] input )
    {
        return Convert.ToBase64String( input ).Replace( "+", "-" ).Replace( "/", "_" );
    }

    /// <summary>
    /// Reverses the character swap. Convert throws a FormatException if the result is not valid
    /// Base64, and a null input fails on Replace.
    /// </summary>
    public static byte[] FromUrlSafeBase64( string input )
    {
        return Convert.FromBase64String( input.Replace( "-", "+" ).Replace( "_", "/" ) );
    }

    /// <summary>
    /// The file is read as consecutive records, each made of a 4-byte length (BitConverter byte
    /// order) and then that many payload bytes. _index is zero-based, and null is returned when the
    /// file does not exist.
    /// </summary>
    public static byte[] LoadXMLBytesFromUpdate(int _index)
    {
        if (File.Exists(Application.persistentDataPath + "/data.save"))
        {
            int totalBytes = 0;
            FileStream myStream = File.OpenRead(Application.persistentDataPath + "/data.save");

            byte[] data_length = new byte[4];
            byte[] updateData = null;

            // totalBytes holds the absolute offset reached so far. For index 1 with a first length
            // of 10, the offset goes to 4 after the prefix and to 14 after the skip, then the
            // second prefix is read at 14 and its payload at 18.
            for (int i = 0; i <= _index; i++ )
            {
                myStream.Read(data_length, 0, 4);
                totalBytes += 4;

                if (i < _index)
                {
                    int bytesToSkip = BitConverter.ToInt32(data_length, 0);
                    totalBytes += bytesToSkip;
                    myStream.Seek(totalBytes, SeekOrigin.Begin);
                }
                else
                {
                    updateData = new byte[BitConverter.ToInt32(data_length, 0)];
                    myStream.Read(updateData, 0, updateData.Length);
                    break;
                }
            }
            
            myStream.Close();

            return updateData;
        }

        return null;
    }
}
