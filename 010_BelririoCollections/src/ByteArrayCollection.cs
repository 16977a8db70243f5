/*
 * Gathers byte-array chunks in an ArrayList and merges them into one array. Every Add overload
 * ends in base.Add, with single bytes and slices stored as new arrays; Join sizes its result via
 * LengthInBytes and then replaces all chunks with it.
 */
#region Using Directives
using System;
using System.Collections;
#endregion

namespace Belririo.Collections {
	public class ByteArrayCollection : ArrayList {

		#region Methoden
		public override int Add(object value) {
			if ( value == null ) {
				return 0;
			}

			return Add((byte[])value);
		}

		public int Add(byte[] value) {
			if ( value == null ) {
				return 0;
			}

			return base.Add( value );
		}

		/// <summary>
		/// Copies a slice into a new array: {10,20,30,40} with start 1 and length 2 stores {20,30}.
		/// </summary>
		public int Add(byte[] value, int nStartIndex, int nLength) {
			if ( value == null ) {
				return 0;
			}

			byte[] ayRet = new byte[nLength];

			for (int i=0 ; i<nLength ; i++) {
				ayRet[i] = value[i + nStartIndex];
			}

			return base.Add( ayRet );
		}

		public int Add(byte b) {
			byte[] value = { b }; 

			return Add( value );
		}

		public int Add(ByteArrayCollection oSubCollection) {
			int nRet = 0;

			foreach ( byte[] b in oSubCollection ) {
				nRet += Add(b);
			}

			return nRet;
		}


		// Fuegt alle Byte-Arrays zusammen (in dieser Collection) und gibt ein
		// Ergebnis-Byte-Array zurueck
		public byte[] Join() {
			if ( Count == 0 ) {
				return new byte[0];
			} else if ( Count == 1 ) {
				// A single chunk is returned as the stored array itself, not as a copy.
				return this[0] as byte[];
			} else {
				byte[]	ayRet = null;

				lock( this ) {
				int		nLength;

					nLength = LengthInBytes;

					
					// Only null or empty chunks remain here; they are dropped and null is
					// returned.
					if ( nLength == 0 ) {
						Clear();
						return null;
					} else {
					int		nOffset;

						ayRet = new byte[nLength];
						nOffset = 0;

						// Null chunks are skipped, so [{1,2}, null, {3}] becomes the single chunk
						// {1,2,3}.
						while ( Count > 0 ) {
							if ( this[0] != null ) {
								((byte[])this[0]).CopyTo( ayRet, nOffset );
								nOffset += ((byte[])this[0]).Length;
							}

							RemoveAt( 0 );
						}

						Add( ayRet );
					}
				}
				return ayRet;
			}
		}
		#endregion

		#region Properties
		#region Inhalt
		public int LengthInBytes {
			get {
				int nRet = 0;

				foreach ( byte[] b in this ) {
					if ( b != null ) {
						nRet += b.Length;
					}
				}

				return nRet;
			}
		}
		#endregion
		#endregion
	}
}
