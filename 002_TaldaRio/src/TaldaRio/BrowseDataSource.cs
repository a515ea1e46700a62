/*
 * Wraps a DataWrapC reader as a read-only source for a grid. Construction runs Init, which opens
 * the reader through the lazy dwc property, records the record count and builds m_fields, a
 * per-column table of translated types. Cell reads go through GetRecord, which repositions the
 * reader only when the row changes. FieldValue adds a per-cell cache on top of that and attaches
 * display notes. The record count shown is capped at TruncationLimit, and Selection ranges beyond
 * the cap can be trimmed. The same cell accessors feed the status text, the spatial extents and
 * the two clipboard builders. Close and Dispose release the reader, and any later access through
 * dwc opens it again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace TaldaRio
{
	/// <summary>
	/// A Read Only data source that provides functionality to do
	/// 1. Row and column navigation
	/// 2. Sorting of data   
	/// </summary>
	public partial class BrowseDataSource: IDisposable
	{
		/// <summary>
		/// Set once by Init from the constructor's path; Open, GetFileInfoText and the copy
		/// constructor read it.
		/// </summary>
		private string dataPath;
		/// <summary>
		/// Use the property 'dwc' instead.
		/// </summary>
		private DataWrapC dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE = null;

		#region Protected members
		/// <summary>
		/// Column categories derived in Init from the reader's field type and the field's source
		/// text; the cell accessors and the Is...Column tests branch on them.
		/// </summary>
		protected internal enum E_FieldTypeTranslated
		{
			Other,
			String,
			Float,
			Spatial,
			Blob,
			BehaviorProfile,
			Snippet,
		};
		/// <summary>
		/// Pairs the reader's own field description with the translated category for one column.
		/// </summary>
		protected internal struct FieldInfo
		{
			public DataWrapC.FieldInfo origFieldInfo;
			public E_FieldTypeTranslated TypeTranslated;
		};

		/// <summary>
		/// One entry per column in reader field order, filled by Init; NumColumns is its length.
		/// </summary>
		protected internal FieldInfo[] m_fields;
		#endregion

		#region Properties
		/// <summary>
		/// Also used by the copy constructor, which opens a second reader on the same path.
		/// </summary>
		public virtual string DataPath
		{
			get
			{
				return dataPath;
			}
		}

		/// <summary>
		/// **USE THIS PROPERTY INSTEAD OF dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE **!
		///
		/// Dynamically create dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE on-demand instead
		/// of at construction time.
		/// </summary>
		private DataWrapC dwc
		{
			// Every use of dwc goes through Open first, so the reader is created on first access,
			// including after Close, and stays open until Close.
			get
			{
				Open();
				return dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE;
			}
		}

        /// <summary>
        /// Protect against users pulling too much data into a grid at once, using too much memory.
        /// </summary>
		public long TruncationLimit
		{
			// Evaluates to 2147483646, one below Int32.MaxValue.
			get
			{
                //We have to save room here for +1,+2,+3 type logic that manipulates this number into a signed integer.
                return (Int32.MaxValue - 1);
        }
		}

		#region Properties intended for grid or column header display

		public int NumColumns
		{
			get
			{
				return m_fields.Length;
			}
		}

		/// <summary>
		/// Use NumRecords instead of dwc.GetNumRecords() except in
		/// Init(), because we need to limit
		/// the number of records we pull from the data source.
		/// </summary>
		private long numRecords_USE_PROPERTY_VERSION_NOT_THIS_ONE = 0;
		/// <summary>
		/// Record count the grid should expose, capped at TruncationLimit; for example, an actual
		/// count of 3,000,000,000 reads as 2,147,483,646 here, while NumRecordsActual keeps the
		/// full count.
		/// </summary>
		public long NumRecords
		{
			get
			{
				if( numRecords_USE_PROPERTY_VERSION_NOT_THIS_ONE > TruncationLimit )
				{
					return TruncationLimit;
				}
				return numRecords_USE_PROPERTY_VERSION_NOT_THIS_ONE;
			}
		}

		public long NumRecordsActual
		{
			get
			{
				return numRecords_USE_PROPERTY_VERSION_NOT_THIS_ONE;
			}
		}

		/// <summary>
		/// True only when the reader reported more records than TruncationLimit, which is when
		/// NumRecords and NumRecordsActual differ.
		/// </summary>
		public bool Truncating
		{
			get 
			{ 
				return NumRecordsActual > TruncationLimit; 
			}
		}

		/// <summary>
		/// Format selector passed to DataWrapC when Open creates the reader.
		/// </summary>
		private int m_nFormat = -1;
		public BrowseDataSource(string path, bool bAllowExport = true, int nFormat = -1)
		{
			m_nFormat = nFormat;
			// Init reads the record count and field table through dwc, so the file is opened here,
			// and m_nFormat must already be set.
			Init(path);
			m_bAllowExport = bAllowExport;
			selection = new Selection( this.TruncationLimit );
		}

		/// <summary>
		/// Opens the same data path as another source and copies its selection.
		/// </summary>
		public BrowseDataSource(BrowseDataSource other)
		{
			m_nFormat = other.m_nFormat;
			// Reads the other source's path and metadata again through a new reader; the selection
			// ranges are copied afterwards, and the cell cache starts empty.
			Init(other.DataPath);
			m_bAllowExport = other.m_bAllowExport;
			selection = new Selection(other.selection, this.TruncationLimit);
		}

		/// <summary>
		/// Exposes the export flag to callers; nothing in this class reads it.
		/// </summary>
		public bool AllowExport
		{
			get
			{
				return this.m_bAllowExport;
			}
			set
			{
				this.m_bAllowExport = value;
			}
		}
		bool m_bAllowExport = true;

		/// <summary>
		/// Stores the path, reads the raw record count, then classifies every field once so later
		/// column queries never ask the reader again.
		/// </summary>
		private void Init(string path)
		{
			dataPath = path;

			// Stores the uncapped count; NumRecords applies the TruncationLimit cap when read.
			numRecords_USE_PROPERTY_VERSION_NOT_THIS_ONE = dwc.GetNumRecords();
			  
			m_fields = new FieldInfo[dwc.GetNumFields()];
			for( int i = 0; i < NumColumns; i++ )
			{
				DataWrapC.FieldInfo fieldInfo = dwc.GetFieldInfo(i);
				m_fields[i].origFieldInfo = fieldInfo;
				string ft = DataWrapC.GetFieldTypeAsString(fieldInfo.ft);
				// This may be simplifiable if we change DataWrapC to do more of the translation.
				if ( DW2FieldType.IsString(ft) )
				{
					// String fields are split by the prefix of their source text: "Report:" makes
					// a Snippet column, "BehaviorProfile:" a BehaviorProfile column, and anything
					// else a plain String column. The string test comes before the Blob, Spatial
					// and Float tests.
					if ( fieldInfo.strSource.StartsWith("Report:") )
					{
						m_fields[i].TypeTranslated = E_FieldTypeTranslated.Snippet;
					}
					else if ( fieldInfo.strSource.StartsWith("BehaviorProfile:") )
					{
						m_fields[i].TypeTranslated = E_FieldTypeTranslated.BehaviorProfile;
					}
					else
					{
						m_fields[i].TypeTranslated = E_FieldTypeTranslated.String;
					}
				}
				else if ( fieldInfo.ft == DataWrapC.FieldType.E_FT_Blob )
				{
					m_fields[i].TypeTranslated = E_FieldTypeTranslated.Blob;
				}
				else if ( fieldInfo.ft == DataWrapC.FieldType.E_FT_SpatialObj )
				{
					m_fields[i].TypeTranslated = E_FieldTypeTranslated.Spatial;
				}
				else if ( fieldInfo.ft == DataWrapC.FieldType.E_FT_Float || fieldInfo.ft == DataWrapC.FieldType.E_FT_Double )
				{
					m_fields[i].TypeTranslated = E_FieldTypeTranslated.Float;
				}
				else
				{
					m_fields[i].TypeTranslated = E_FieldTypeTranslated.Other;
				}
			}

			// A new cache on each Init, so values cached for another path never carry over.
			cache = new SetAssociateCache(10000, 6);
		}
		#endregion
		#endregion

		/// <summary>
		/// Shared with the UI, which reads and edits its ranges directly; TruncateSelection and the
		/// clipboard builders walk its m_selection list.
		/// </summary>
		public Selection selection;

		/// <summary>
		/// Row the reader is currently positioned on, or -1 when none; GetRecord uses it to skip
		/// repositioning, and Close resets it.
		/// </summary>
		private int mostRecentlyAccessedRow = -1;

		public void Open()
		{
            if (this.dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE != null)
			{
				return;
			}

            // The option string asks the reader to include bounding-rectangle data;
            // GetSpatialExtents later reads an MBR element from the record metadata.
            this.dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE = new DataWrapC(this.dataPath, "<FormatSpecificOptions><IncludeBoundingRect>True</IncludeBoundingRect></FormatSpecificOptions>", m_nFormat);
        }

		public void Close()
		{
            if (this.dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE != null)
			{
                this.dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE.Close();
                this.dwc_USE_PROPERTY_VERSION_NOT_THIS_ONE = null;
				// Forgetting the row makes the next GetRecord seek again on the reopened reader
				// instead of trusting a position from the closed one.
				mostRecentlyAccessedRow = -1;
			}
		}

		/// <summary>
		/// When the source is truncating, drops or shortens selection ranges so that no selected
		/// record lies at or past TruncationLimit.
		/// </summary>
		public void TruncateSelection()
		{
			if (Truncating)
			{
                // A one-record probe at TruncationLimit + 1; BinarySearch either finds a range
                // starting there or returns the complement of the insertion point, and everything
                // from that index on lies past the probe.
                DataWrapC.SelectionObj nav = new DataWrapC.SelectionObj(TruncationLimit + 1, 1);
                int pos = selection.m_selection.BinarySearch(nav);
				if (pos >= 0)
				{
					while (pos < selection.m_selection.Count)
					{
						selection.m_selection.RemoveAt(pos);
					}
				}
				else
				{
					// Everything at or after the insertion point is removed; the range just before
					// it may still run past the limit and is trimmed below.
					pos = ~pos;
					while (pos < selection.m_selection.Count)
					{
						selection.m_selection.RemoveAt(pos);
					}
					if (pos > 0)
					{
                        DataWrapC.SelectionObj s = selection.m_selection[pos - 1];
						// Trims the last kept range to end just below the limit; with a limit of
						// 100 and a range starting at 95 with length 10 (95 to 104), the length
						// becomes 5, covering 95 to 99. The edited element is then stored back by
						// removing and reinserting it at the same index.
						if (s.m_nFirstRec + s.m_nLen > TruncationLimit)
						{
							s.m_nLen = TruncationLimit - s.m_nFirstRec;
							selection.m_selection.RemoveAt(pos - 1);
							selection.m_selection.Insert(pos - 1, s);
						}
					}
				}
			}
		}

		/// <summary>
		/// Column accessors guard the upper bound only, and return a placeholder or empty string
		/// for an index at or past NumColumns.
		/// </summary>
		public string ColumnName(int index)
		{
			if (index >= NumColumns)
			{
				return "Invalid Column Index";
			}
			return m_fields[index].origFieldInfo.strFieldName;
		}

		public string ColumnType(int index)
		{
			if (index >= NumColumns)
			{
				return "";
			}
			return DataWrapC.GetFieldTypeAsString(m_fields[index].origFieldInfo.ft);
		}

		public string ColumnSize(int index)
		{
			if (index >= NumColumns)
			{
				return "";
			}
			// FixedDecimal columns show size and scale; a size of 10 and a scale of 2 give "10.2".
			if (ColumnType(index) == "FixedDecimal")
			{
				return m_fields[index].origFieldInfo.nSize.ToString() + "." + m_fields[index].origFieldInfo.nScale.ToString();
			}
			return m_fields[index].origFieldInfo.nSize.ToString();
		}

		public string ColumnSource(int index)
		{
			if (index >= NumColumns)
			{
				return "";
			}
			return m_fields[index].origFieldInfo.strSource;
		}

		public string ColumnDescription(int index)
		{
			if (index >= NumColumns)
			{
				return "";
			}
			return m_fields[index].origFieldInfo.strDescription;
		}

		public bool IsSnippetColumn(int index)
		{
			if (index >= NumColumns)
			{
				return false;
			}
			return m_fields[index].TypeTranslated == E_FieldTypeTranslated.Snippet;
		}

		public bool HasSnippetData()
		{
			for (int i = 0; i < NumColumns; i++)
			{
				if (IsSnippetColumn(i))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsBehaviorProfileColumn(int index)
		{
			if (index >= NumColumns)
			{
				return false;
			}
			return m_fields[index].TypeTranslated == E_FieldTypeTranslated.BehaviorProfile;
		}

		public bool HasBehaviorProfileData()
		{
			for (int i = 0; i < NumColumns; i++)
			{
				if (IsBehaviorProfileColumn(i))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsSpatialColumn(int index)
		{
			if (index >= NumColumns)
			{
				return false;
			}
			return m_fields[index].TypeTranslated == E_FieldTypeTranslated.Spatial;
		}

		public bool HasSpatialData()
		{
			for (int i = 0; i < NumColumns; i++)
			{
				if (IsSpatialColumn(i))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsBlobColumn(int index)
		{
			if (index >= NumColumns)
			{
				return false;
			}
			return m_fields[index].TypeTranslated == E_FieldTypeTranslated.Blob;
		}

		public bool IsStringColumn(int index, bool includeSnippets)
		{
			if (index >= NumColumns)
			{
				return false;
			}
			return (m_fields[index].TypeTranslated == E_FieldTypeTranslated.String) 
				|| (includeSnippets && m_fields[index].TypeTranslated == E_FieldTypeTranslated.Snippet);
		}

		/// <summary>
		/// Applies the same five tests as GetNote, so on plain String columns it is true exactly
		/// when GetNote would return text; Snippet columns never warrant a note.
		/// </summary>
		public bool WarrantsNote(long record, int column)
		{
			if ( !IsStringColumn(column, false) )
			{
				return false;
			}
			string val = FieldValue(record, column);
			if ( val.StartsWith(" ") )
			{
				return true;
			}
			if ( val.EndsWith(" ") )
			{
				return true;
			}
			if ( val.IndexOfAny(new char[]{'\t','\n'}) != -1 )
			{
				return true;
			}
			if ( val.Length > 256 )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the empty string if there are no notes, a sentence naming the note if there is exactly one,
		/// or all notes separated by commas with the last one joined by "and" if there is more than one note.
		/// </summary>
		public static string GetNote(string field)
		{
			// Tests run in a fixed order, which sets the order of the phrases in the sentence.
			List<string> notes = new List<string>();
			if ( field.StartsWith(" ") )
			{
				notes.Add(@"leading spaces");
			}
			if ( field.EndsWith(" ") )
			{
				notes.Add(@"trailing spaces");
			}
			if ( field.Contains("\t") )
			{
				notes.Add(@"embedded tabs");
			}
			if ( field.Contains("\n") )
			{
				notes.Add(@"embedded newlines");
			}
			if ( field.Length > 256 )
			{
				notes.Add(">256 characters");
			}
			if (notes.Count == 0)
			{
				return "";
			}
			if ( notes.Count == 1 )
			{
				return "This cell has " + notes[0] + ".";
			}
			// The last phrase is split off so it can be joined with "and"; leading spaces,
			// trailing spaces and tabs give "This cell has leading spaces, trailing spaces and
			// embedded tabs."
			string note1 = notes[notes.Count-1];
			notes.RemoveAt(notes.Count-1);
			return "This cell has " + string.Join(", ", notes.ToArray()) + " and " + note1 + ".";
		}

		/// <summary>
		/// Like the static overload, but returns "" for any column that is not a plain String
		/// column.
		/// </summary>
		public string GetNote(long record, int column)
		{
			if ( !IsStringColumn(column, false) )
			{
				return "";
			}
			return GetNote(FieldValue(record, column));
		}

		/// <summary>
		/// Returns the text after the first colon of a "Report:" source, so "Report:Summary" gives
		/// "Summary"; any other source, or an index past the last column, gives null.
		/// </summary>
		public string SnippetType(long index)
		{
			if (index >= NumColumns)
			{
				return null;
			}
			DataWrapC.FieldInfo fieldInfo = m_fields[index].origFieldInfo;
			if (fieldInfo.strSource.StartsWith("Report:"))
			{
				return fieldInfo.strSource.Split(':')[1];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Positions the reader on a record and reads it, skipping both steps when the record is
		/// already current. Returns false when the read fails, and then clears the current row so
		/// the next call seeks again.
		/// </summary>
		private bool GetRecord(long record)
		{
            if (record != this.mostRecentlyAccessedRow)
			{
				this.dwc.GoRecord(record);
				if (!this.dwc.GetNextRecord())
				{
					this.mostRecentlyAccessedRow = -1;
					return false;
				}
				// The row is kept as an int; NumRecords never exceeds 2147483646, which still
				// fits.
				this.mostRecentlyAccessedRow = (int)record;
			}
			return true;
		}

		/// <summary>
		/// Returns false, not null, for out-of-range coordinates or a record that cannot be read.
		/// </summary>
		public bool IsNullCell(long record, int column)
		{
			if ( record < 0 || column < 0 || record >= NumRecords || column >= NumColumns )
			{
				return false;
			}
			if ( !GetRecord(record) )
			{
				return false;
			}
			return dwc.IsFieldNull(column);
		}

		/// <summary>
		/// Returns 0 for a record outside the range or one that cannot be read.
		/// </summary>
		public int RecordLength( long record )
		{
			if ( record < 0 || record >= NumRecords )
			{
				return 0;
			}
			if ( !GetRecord(record) )
			{
				return 0;
			}
			return dwc.GetRecordLength();
		}

		/// <summary>
		/// The Raw accessors bypass the cache, notes, null marker and length cap, and return ""
		/// when the record cannot be read.
		/// </summary>
		public string FieldValueRaw(long record, int column)
		{
			if ( !GetRecord(record) )
			{
				return "";
			}
			return dwc.GetFieldAsString(column);
		}

		public string FieldValueRawFromUtf8(long record, int column)
		{
			if ( !GetRecord(record) )
			{
				return "";
			}
            return dwc.GetFieldAsStringFromUtf8(column);
		}

		/// <summary>
		/// Used by the XML clipboard builder, so spatial cells are exported in the reader's GeoJSON
		/// form.
		/// </summary>
		public string FieldValueRawGeoJson(long record, int column)
		{
			if ( !GetRecord(record) )
			{
				return "";
			}
            return dwc.GetFieldAsGeoJson(column);
		}

		/// <summary>
		/// Holds formatted cell values keyed by row and column; only FieldValue reads and fills it.
		/// </summary>
		private SetAssociateCache cache;
		private class CacheKey
		{
			public long nRow;
			public long nCol;
			public override int GetHashCode()
			{
				// Mixes row and column with two large multipliers so nearby cells spread across
				// the cache's hash space.
				return (int)(nCol * 103576933 + nRow * 580058293);
			}
			public override bool Equals(object obj)
			{
				CacheKey key = obj as CacheKey;
				return obj != null && nRow == key.nRow && nCol == key.nCol;
			}
		}
		/// <summary>
		/// Stores the value after the null marker, snippet substitution and length cap, but before
		/// notes or rounding, so notes are computed fresh on each call.
		/// </summary>
		private class CacheData
		{
			public string strValue;
			public bool bIsNull;
		}

		/// <summary>
		/// Returns the value rounded to 6 decimal places and sets a note only when rounding changed
		/// its text. Input that does not parse as a double comes back unchanged with no note.
		/// </summary>
		private static string FixupDouble( string value, out string strNote )
		{
			strNote = "";
			double d;
			if ( !double.TryParse(value, out d) )
			{
				return value;
			}
			// The original is re-rendered through the same ToString and lower-casing path as the
			// rounded value, so only a real change in digits differs; "1E-07" becomes "1e-07",
			// rounds to 0 and prints as "0", so a note is set.
			value = d.ToString().ToLower();
			d = Math.Round(d, 6);
			string newValue = d.ToString().ToLower();
			if ( newValue != value )
			{
				strNote = "The display value was rounded to 6 decimal places for clarity.";
			}
			return newValue;
		}

		/// <summary>
		/// bIsNull is true if the field is null or the value could not be read.
		/// </summary>
		public string FieldValue(long record, int column, out bool bIsNull, out string strNote, bool bNeedNote = true)
		{
			// Defaults cover early exits: a column index past the end, or a record that cannot be
			// read, returns "" with bIsNull true and no note.
			bIsNull = true;
			strNote = "";
			if (column >= NumColumns)
			{
				return "";
			}

			// A cache hit skips the reader entirely, so repeated paints of the same cell never
			// move the reader.
			CacheKey key = new CacheKey();
			key.nRow = record;
			key.nCol = column;
			CacheData result = cache.Fetch(key) as CacheData;
			if (result == null)
			{
				if (!GetRecord(record))
				{
					return "";
				}

				result = new CacheData();
				result.bIsNull = dwc.IsFieldNull(column);
				if (result.bIsNull)
				{
					// Null cells are stored as the literal "[Null]", with bIsNull telling callers
					// it is a marker rather than data.
					result.strValue = "[Null]";
				}
				else if (m_fields[column].TypeTranslated == E_FieldTypeTranslated.Snippet)
				{
					result.strValue = SnippetType(column);
				}
				else
				{
					result.strValue = dwc.GetFieldAsString(column);
					// Values longer than 32,768 characters are cut to that length and "..." is
					// added, so a cached display value is at most 32,771 characters.
					if ( result.strValue.Length > 32 * 1024 )
					{
						result.strValue = result.strValue.Substring(0, 32 * 1024) + @"...";
					}
				}

				cache.Enter(key, result);
			}

			bIsNull = result.bIsNull;
			string strFieldValueToDisplay = result.strValue;
			// Notes apply only to non-null values and only when asked for. String columns get
			// whitespace and length notes, and Float columns are rounded for display; other types
			// pass through unchanged.
			if (!bIsNull && bNeedNote)
			{
				if (m_fields[column].TypeTranslated == E_FieldTypeTranslated.String)
				{
					strNote = GetNote(result.strValue);
				}
				else if (m_fields[column].TypeTranslated == E_FieldTypeTranslated.Float)
				{
					strFieldValueToDisplay = FixupDouble(strFieldValueToDisplay, out strNote);
				}
			}
			return strFieldValueToDisplay;
		}

		public string FieldValue(long record, int column)
		{
			bool bNull;
			string strNote;
			// Passes false for bNeedNote, so Float values come back unrounded; the tab-delimited
			// clipboard text uses this overload.
			return FieldValue(record, column, out bNull, out strNote, false);
		}

		public string GetFieldSpatialDesc(long record, int column)
		{
			if (!GetRecord(record))
			{
				return "";
			}
			return dwc.GetFieldSpatialDesc(column);			
		}

		public string GetFieldBlobText(long record, int column)
		{
			if (!GetRecord(record))
			{
				return "";
			}
			return dwc.GetFieldBlobText(column);
		}

		/// <summary>
		/// Metadata comes from the reader's current state; GetSpatialExtents parses the same call.
		/// </summary>
		public string GetRecordXMLMetainfo()
		{
			return dwc.GetRecordXmlMetaData();
		}

		#region Dynamically generated text

		/// <summary>
		/// Singular "1 field, " for exactly one column; other counts use group separators, such as
		/// "1,024 fields, ".
		/// </summary>
		protected string GetFieldText()
		{
			if (NumColumns != 1)
			{
				return NumColumns.ToString("N0") + " fields, ";
			}
			return "1 field, ";
		}

		protected virtual string GetRecordText()
		{
			string result = "";
			if (!Truncating)
			{
				if (NumRecordsActual == 1)
				{
					result += "1 record displayed";
				}
				else
				{
					result += String.Format("{0} records displayed", NumRecordsActual.ToString("N0"));
				}
			}
			else
			{
				// When truncating, the displayed count uses group separators and the actual count
				// uses scientific notation, such as "2,147,483,646 of 3.000E+009 records
				// displayed".
				result += String.Format("{0} of {1} records displayed", NumRecords.ToString("N0"), NumRecordsActual.ToString("E3"));
			}
			return result;
		}

		/// <summary>
		/// Empty when the path is not an existing file. Sizes under 10,000 show in bytes, then KB,
		/// MB and GB, with one decimal below 10 units of each and whole numbers above; 10,100 bytes
		/// show as "9.9 KB". The GB threshold is cast to long because 10*1024*1024*1024 overflows
		/// an int.
		/// </summary>
		protected virtual string GetFileInfoText()
		{
			string result = "";
			if (File.Exists(dataPath))
			{
				long size = (new FileInfo(DataPath)).Length;
				if (size < 10000)
				{
					result += size.ToString() + " bytes";
				}
				else if ( size < 10*1024 )
				{
					result += ((double)size/(double)1024).ToString("#.0") + " KB";
				}
				else if ( size < 1024*1024 )
				{
					result += ((double)size/(double)1024).ToString("#") + " KB";
				}
				else if ( size < 10*1024*1024 )
				{
					result += ((double)size/1048576).ToString("#.0") + " MB";
				}
				else if ( size < 1024*1024*1024 )
				{
					result += ((double)size/1048576).ToString("#") + " MB";
				}
				else if ( size < (long)10*1024*1024*1024 )
				{
					result += ((double)size/1073741824.0).ToString("#.0") + " GB";
				}
				else
				{
					result += ((double)size/1073741824.0).ToString("#") + " GB";
				}
			}
			return result;
		}

		/// <summary>
		/// Concatenates records, fields and file size; the file part is empty when the path is not
		/// a file.
		/// </summary>
		public string DescriptiveText
		{
			get
			{
				return GetRecordText() + ", " + GetFieldText() + GetFileInfoText();
			}
		}

		public virtual string ShortDescriptiveText
		{
			get
			{
				return GetRecordText() + ", " + GetFileInfoText();
			}
		}

		/// <summary>
		/// Counts every record in every selection range, which can include records the grid does
		/// not show.
		/// </summary>
		public string SelectionText
		{
			get
			{
				long nSelected = selection.Count(); 
				if (nSelected == 1)
				{
					return "1 record selected";
				}
				return nSelected.ToString("N0") + " records selected";
			}
		}
		#endregion

		#region User Interface Functions
        /// <summary>
        /// Reads the dataset's bounding rectangle from the record metadata, pads it, clamps it to
        /// map limits and enforces a minimum span. On any exception or a missing MBR element, all
        /// four outputs are 0 and it returns false.
        /// </summary>
        public bool GetSpatialExtents(out double left, out double top, out double right, out double bottom)
		{
			try
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				// With no resolver, the parser fetches no external DTDs or entities named in the
				// metadata.
				doc.XmlResolver = null;
                string metainfoAsString = dwc.GetRecordXmlMetaData();
				doc.LoadXml(metainfoAsString);
                System.Xml.XmlElement mbrelement = TelbelorNetXmlUtil.GetFirstChildByName(doc.DocumentElement, "MBR", false);
				if (mbrelement != null)
				{
					// TryParse writes 0 for a missing or malformed attribute, so every out
					// parameter is assigned before the padding math runs.
					double.TryParse(mbrelement.GetAttribute("left"), out left);
					double.TryParse(mbrelement.GetAttribute("top"), out top);
					double.TryParse(mbrelement.GetAttribute("right"), out right);
					double.TryParse(mbrelement.GetAttribute("bottom"), out bottom);

					// Expand it by 10%
					double padX = (right - left) * 0.1 / 2.0;
					// Each side moves out by 5% of the span. Example: a width of 10 gives padX = 0.5,
					// so the padded width is 11.
					double padY = (top - bottom) * 0.1 / 2.0;
					// Top grows and bottom shrinks, so top is treated as the larger, northern
					// value.
					left -= padX;
					top += padY;
					right += padX;
					bottom -= padY;

					// Make sure the scaled version doesn't go outside of the valid world bounds
					if (top > 85.0)
					{
						// Latitude is clamped to ±85 and longitude to ±180.
						top = 85.0;
					}
					if (bottom < -85.0)
					{
						bottom = -85.0;
					}
					if (right > 180.0)
					{
						right = 180.0;
					}
					if (left < -180.0)
					{
						left = -180.0;
					}

					// Make sure the left and right don't cross over each other.
					if (right - left < 0.005)
					{
						// A span under 0.005 is widened by 0.005 on each side, so a single point
						// becomes a box 0.01 wide.
						left -= 0.005;
						right += 0.005;
					}
					// Make sure the bottom and top don't cross over each other.
                    if (top - bottom < 0.005)
					{
						top += 0.005;
						bottom -= 0.005;
					}

					return true;
				}
			}
			catch (Exception)
			{
			}
			// Reached both on exceptions and when no MBR element exists.
			left = top = right = bottom = 0;
			return false;
		}

		/// <summary>
		/// Builds text with tab-separated cells and CRLF-separated rows, optionally led by a header
		/// row. Null cells are written empty instead of "[Null]". Throws once the text passes
		/// 5,000,000 characters.
		/// </summary>
		public string ConstructTabDelimitedClipboardText(bool withHeaders, bool selectedRecordsOnly, bool selectedColumnsOnly, bool[] columns)
		{
			StringBuilder strbuild = new StringBuilder();

            if (withHeaders)
			{
				bool first = true;
				for (int i = 0; i < NumColumns; i++)
				{
					// columns is indexed by column number and is read only when
					// selectedColumnsOnly is set.
					if ( !selectedColumnsOnly || columns[i] )
					{
						if (!first)
						{
							strbuild.Append('\t');
						}
						first = false;
						strbuild.Append(ColumnName(i));
                    }
                }
            }

			if (selectedRecordsOnly)
			{
				bool bFirstOutputRecord = true; // whether we've written a record or not!
				foreach (DataWrapC.SelectionObj obj in selection.m_selection)
				{
					for( long nrec = obj.m_nFirstRec; nrec < obj.m_nFirstRec + obj.m_nLen; nrec++ )
					{
						// A CRLF goes before every record except the first one when there is no
						// header, so the text never starts or ends with a blank line.
						if (!bFirstOutputRecord || withHeaders)
						{
							strbuild.Append("\r\n");
						}
						bFirstOutputRecord = false;
						bool bFirstOutputCell = true;
						for (int nCol = 0; nCol < NumColumns; nCol++)
						{
							if ( !selectedColumnsOnly || columns[nCol] )
							{
								if(!bFirstOutputCell)
								{
									strbuild.Append('\t');
								}
								bFirstOutputCell = false;
								// Values come from the cached display path, so long values keep
								// the 32,768-character cap and its trailing "...".
								string strCell = (IsNullCell(nrec, nCol) ? "" : FieldValue(nrec, nCol));
								strbuild.Append(strCell);
								if ( strbuild.Length > 5000000 /* 2500000 wide UTF-16 characters */ )
								{
									throw new Exception("There is too much data to copy to the clipboard.");
								}
							}
						}
				}
				}
			}
			else
			{
				// Iterates to NumRecords, so a truncated source copies at most TruncationLimit
				// rows.
				for (long nRec = 0; nRec < NumRecords; nRec++)
                {
					if (nRec > 0 || withHeaders)
				{
						strbuild.Append("\r\n");
					}
					for (int nCol = 0; nCol < NumColumns; nCol++)
					{
						if(nCol > 0)
						{
							strbuild.Append('\t');
						}
						string strCell = (IsNullCell(nRec, nCol) ? "" : FieldValue(nRec, nCol));
						strbuild.Append( strCell );
						if ( strbuild.Length > 5000000 /* 2500000 wide UTF-16 characters */)
						{
							throw new Exception("There is too much data to copy to the clipboard.");
						}
					}
				}
			}
			return strbuild.ToString();
		}

		/// <summary>
		/// Builds an XML document describing a single text-input node whose configuration holds the
		/// field names and every chosen cell as r and c elements. The cells are filled with the
		/// GeoJSON form of each value. Throws once the cell text passes 5,000,000 characters.
		/// </summary>
		public string ConstructTextInputClipboardXml(bool selectedRecordsOnly, bool selectedColumnsOnly, bool[] column)
		{
			// Start with the canned version, which is a constant string.
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml("<?xml version=\"1.0\" ?>\n<DalladexDocument>\n</DalladexDocument>\n");

			// Construct a standard Nodes element.
			System.Xml.XmlElement nodesElement = TelbelorNetXmlUtil.CreateElement("Nodes", doc.DocumentElement);
			// Construct a standard GUI setup element.
			System.Xml.XmlElement nodeElement = TelbelorNetXmlUtil.CreateElement("Node", nodesElement);
			nodeElement.SetAttribute("ToolID", "1");
			System.Xml.XmlElement guiElement = TelbelorNetXmlUtil.CreateElement("GuiSettings", nodeElement);
			guiElement.SetAttribute("Plugin", "DalladexBasePluginsGui.TextInput.TextInput");
			System.Xml.XmlElement positionElement = TelbelorNetXmlUtil.CreateElement("Position", guiElement);
			positionElement.SetAttribute("x", "100");
			positionElement.SetAttribute("y", "100");
			// Construct a standard engine element
			System.Xml.XmlElement engineElement = TelbelorNetXmlUtil.CreateElement("EngineSettings", nodeElement);
			engineElement.SetAttribute("EngineDll", "DalladexBasePluginsEngine.dll");
			engineElement.SetAttribute("EngineDllEntryPoint", "DalladexTextInput");

			// Control
			System.Xml.XmlElement propertiesElement = TelbelorNetXmlUtil.CreateElement("Properties", nodeElement);
			System.Xml.XmlElement configurationElement = TelbelorNetXmlUtil.CreateElement("Configuration", propertiesElement);
			// The row count matches the number of r elements written below: the selection total,
			// or the capped record count.
			TelbelorNetXmlUtil.SaveAsXml(configurationElement, "NumRows", selectedRecordsOnly ? selection.Count() : NumRecords);
			// Fields element
			System.Xml.XmlElement fieldsElement = TelbelorNetXmlUtil.CreateElement("Fields", configurationElement);
			for (int nc = 0; nc < NumColumns; nc++)
			{
				if ( !selectedColumnsOnly || column[nc] )
				{
					System.Xml.XmlElement fieldElement = TelbelorNetXmlUtil.CreateElement("Field", fieldsElement);
					fieldElement.SetAttribute("name", ColumnName(nc));
				}
			}
			// Data element
			System.Xml.XmlElement dataElement = TelbelorNetXmlUtil.CreateElement("Data", configurationElement);
			// Counts only cell text, not XML markup; as an int it cannot overflow before the
			// 5,000,000 check throws.
			int totalClipboardLength = 0;
			if ( selectedRecordsOnly )
			{
				foreach (DataWrapC.SelectionObj obj in selection.m_selection)
				{
					for (long nrec = obj.m_nFirstRec; nrec < obj.m_nFirstRec + obj.m_nLen; nrec++)
					{
						System.Xml.XmlElement recordElement = TelbelorNetXmlUtil.CreateElement("r", dataElement);
						for (int nCol = 0; nCol < NumColumns; nCol++)
						{
							if ( !selectedColumnsOnly || column[nCol] )
							{
								System.Xml.XmlElement cellElement = TelbelorNetXmlUtil.CreateElement("c", recordElement);
								// Uses the uncached raw reader path, so values here are not capped
								// at 32,768 characters.
								string cellValue = FieldValueRawGeoJson(nrec, nCol);
								totalClipboardLength += cellValue.Length;
								if ( totalClipboardLength > 5000000 /* 2500000 wide UTF-16 characters */ )
								{
									throw new Exception("There is too much data to copy to the clipboard.");
								}
								TelbelorNetXmlUtil.SetValue(cellElement, cellValue);
							}
						}
					}
				}
			}
			else
			{
				for (long nRec = 0; nRec < NumRecords; nRec++)
				{
					System.Xml.XmlElement recordElement = TelbelorNetXmlUtil.CreateElement("r", dataElement);
					for (int nCol = 0; nCol < NumColumns; nCol++)
					{
						if ( !selectedColumnsOnly || column[nCol] )
						{
							System.Xml.XmlElement cellElement = TelbelorNetXmlUtil.CreateElement("c", recordElement);
							string cellValue = FieldValueRawGeoJson(nRec, nCol);
							totalClipboardLength += cellValue.Length;
							if ( totalClipboardLength > 5000000 /* 2500000 wide UTF-16 characters */ )
							{
								throw new Exception("There is too much data to copy to the clipboard.");
							}
							TelbelorNetXmlUtil.SetValue(cellElement, cellValue);
						}
					}
				}
			}
			TelbelorNetXmlUtil.CreateElement("Connections", doc.DocumentElement);
			return doc.OuterXml;
		}
		#endregion	// #region User Interface Functions

        /// <summary>
        /// Closes the reader and skips the finalizer, since nothing is left to release.
        /// </summary>
        public void Dispose()
        {
            this.Close();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was not called, and closes the reader then.
        /// </summary>
        ~BrowseDataSource()
        {
            this.Close();
        }
	}
}
