/*
 * Keeps the selected record numbers as a list of (first record, length) ranges kept sorted by
 * BinarySearch order, with touching ranges merged by ToggleSelected. IsSelected and ToggleSelected
 * locate a record by a binary search with a one-record probe and then check the range just before
 * the insertion point. Each toggle that passes the range check raises SelectionChanged, unless
 * SupressEvents is on; turning suppression off raises one catch-up event. BrowseDataSource also
 * edits m_selection directly in TruncateSelection, and that path raises no event.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio
{
	public partial class BrowseDataSource
	{
		/// <summary>
		/// Tracks the selected records as a sorted list of record ranges.
		/// </summary>
		public class Selection 
		{
			/// <summary>
			/// Record numbers at or past this value are never added or removed by ToggleSelected.
			/// </summary>
			private readonly long truncationLimit;

			#region JumpToSelectionDelegate
			/// <summary>
			/// Raised only through FireJumpToSelection; this class never calls it itself.
			/// </summary>
			public delegate void JumpToSelectionDelegate(int firstRecordInNewSelection);

			public event JumpToSelectionDelegate JumpToSelection;

			public void FireJumpToSelection(int firstRecordInNewSelection)
			{
				if (JumpToSelection != null)
				{
					JumpToSelection(firstRecordInNewSelection);
				}
			}
			#endregion

			#region SelectionChangedDelegate
			public delegate void SelectionChangedDelgate();

			public event SelectionChangedDelgate SelectionChanged;

			public bool SupressEvents
			{
				get { return m_SupressEvents; }
				// Clearing suppression fires one SelectionChanged, so listeners catch up on
				// changes made while events were held back.
				set
				{
					if (value != m_SupressEvents)
					{
						m_SupressEvents = value;
						if (!m_SupressEvents)
						{
							FireSelectionChanged();
						}
					}
				}
			}

			private void FireSelectionChanged()
			{
				if (!m_SupressEvents)
				{
					if (SelectionChanged != null)
					{
						SelectionChanged();
					}
				}
			}

			private bool m_SupressEvents;
			#endregion

			/// <summary>
			/// Public so the owner can trim and iterate ranges; any direct edit must keep ranges
			/// sorted and non-overlapping, because the binary searches rely on that.
			/// </summary>
			public List<DataWrapC.SelectionObj> m_selection = new List<DataWrapC.SelectionObj>();

			public Selection(long truncationLimit)
			{
				this.truncationLimit = truncationLimit;
			}

			/// <param name="o">Source for copy operation.</param>
			/// <param name="truncationLimit">Records at or beyond this limit cannot be toggled.</param>
			public Selection(Selection o, long truncationLimit)
			{
				// Copies the range entries but not the event subscribers or the suppression flag.
				this.truncationLimit = truncationLimit;
				foreach (DataWrapC.SelectionObj sel in o.m_selection)
				{
					m_selection.Add(sel);
				}
			}

			public bool HasSelection()
			{
				return m_selection.Count != 0;
			}

			public void ClearSelection()
			{
				if (HasSelection())
				{
					m_selection.Clear();
					FireSelectionChanged();
				}
			}

			/// <summary>
			/// Sums range lengths; ranges (10,5) and (20,3) give 8.
			/// </summary>
			public long Count()
			{
				long nTotalSelected = 0;
				foreach (DataWrapC.SelectionObj obj in m_selection)
				{
					nTotalSelected += obj.m_nLen;
				}
				return nTotalSelected;
			}

			public bool IsSelected(long nRec)
			{
				DataWrapC.SelectionObj navigateTo = new DataWrapC.SelectionObj(nRec, 1);
				// A hit means some range starts exactly at nRec.
				int pos = m_selection.BinarySearch(navigateTo);
				if (pos >= 0)
				{
					return true;
				}
				else
				{
					// Otherwise the only range that can hold nRec is the one just before the
					// insertion point; with a range (10,5), record 12 is inside because 12 < 15.
					pos = ~pos;
					if (pos > 0)
					{
						DataWrapC.SelectionObj other = m_selection[pos - 1];
						return nRec < other.m_nFirstRec + other.m_nLen;
					}
					else
					{
						return false;
					}
				}
			}

			/// <summary>
			/// Sets the selection state for nRec to bSelected, does nothing if it is already that way.
			/// </summary>
			/// <param name="nRec">Number of the record to set.</param>
			/// <param name="bSelected">true if the record should be selected after this function completes.</param>
			public void SetSelected(long nRec, bool bSelected)
			{
				if (IsSelected(nRec) != bSelected)
				{
					ToggleSelected(nRec);
				}
			}

			/// <summary>
			/// Flips one record and returns true when it ends up selected. Neighbouring ranges are
			/// merged or split so the list stays sorted and non-overlapping.
			/// </summary>
			public bool ToggleSelected(long nRec)
			{
				// Out-of-range records return false without firing SelectionChanged, because this
				// return is outside the try block.
				if (nRec < 0 || nRec >= truncationLimit)
				{
					return false;
				}
				try
				{
					if (m_selection.Count == 0)
					{
						m_selection.Add(new DataWrapC.SelectionObj(nRec, 1));
						return true;
					}

					DataWrapC.SelectionObj navigateTo = new DataWrapC.SelectionObj(nRec, 1);
					int pos = m_selection.BinarySearch(navigateTo);
					if (pos >= 0)
					{
						// Deselect it (it is currently selected)
						DataWrapC.SelectionObj obj = m_selection[pos];
						// The record starts a range, so the range is either removed or shortened
						// from its front; the edited element is stored back by remove and insert.
						if (obj.m_nLen == 1)
						{
							m_selection.RemoveAt(pos);
						}
						else
						{
							obj.m_nFirstRec++;
							obj.m_nLen--;
							m_selection.RemoveAt(pos);
							m_selection.Insert(pos, obj);
						}
						return false;
					}
					else
					{
						// pos is ~(next biggest selection object) really (or -1., but we're out of that case).
						pos = ~pos;

						// The record falls before the first range, and the first range is extended
						// down when it starts just after nRec.
						if (pos == 0)
						{
							DataWrapC.SelectionObj obj = m_selection[pos];
							if (obj.m_nFirstRec == nRec + 1)
							{
								obj.m_nFirstRec--;
								obj.m_nLen++;
								m_selection.RemoveAt(pos);
								m_selection.Insert(pos, obj);
							}
							else
							{
								m_selection.Insert(pos, new DataWrapC.SelectionObj(nRec, 1));
							}
							return true;
						}

						// nLastRec is the final record of the range just before nRec; a range
						// (10,5) ends at 14.
						DataWrapC.SelectionObj objLast = m_selection[pos - 1];
						long nLastRec = objLast.m_nFirstRec + objLast.m_nLen - 1;
						if (nRec <= nLastRec)
						{
							if (nRec < nLastRec)
							{
								// Split the object
								m_selection.Insert(pos, new DataWrapC.SelectionObj(nRec + 1, nLastRec - nRec));
								// Splitting (10,5) at 12 inserts (13,2) and shrinks the front to
								// length 2, leaving 10 to 11 and 13 to 14.
								objLast.m_nLen = objLast.m_nLen - (nLastRec - nRec + 1);
								m_selection.RemoveAt(pos - 1);
								m_selection.Insert(pos - 1, objLast);
							}
							else
							{
								// Deselect it (it is currently selected)
								objLast.m_nLen--;
								m_selection.RemoveAt(pos - 1);
								m_selection.Insert(pos - 1, objLast);
							}
							// Both branches above deselect a record inside an existing range.
							return false;
						}
						{
							// Add to the last search object
							if (pos < m_selection.Count && m_selection[pos].m_nFirstRec - 1 == nRec)
							{
								// connect the gap
								if (nLastRec == nRec - 1)
								{
									// Combine three into one
									objLast.m_nLen += m_selection[pos].m_nLen + 1;
									// Merging (10,3) and (14,2) through record 13 gives length 3 +
									// 2 + 1 = 6, covering 10 to 15, and the later range is
									// removed.
									m_selection.RemoveAt(pos - 1);
									m_selection.Insert(pos - 1, objLast);
									m_selection.RemoveAt(pos);
								}
								else
								{
									// Only the following range is adjacent, so it is extended down
									// by one.
									DataWrapC.SelectionObj objNext = m_selection[pos];
									objNext.m_nFirstRec--;
									objNext.m_nLen++;
									m_selection.RemoveAt(pos);
									m_selection.Insert(pos, objNext);
								}
							}
							else if (nLastRec == (nRec - 1))
							{
								// Only the preceding range is adjacent, so it grows by one at its
								// end.
								objLast.m_nLen++;
								m_selection.RemoveAt(pos - 1);
								m_selection.Insert(pos - 1, objLast);
							}
							else
							{
								// No range touches nRec, so a new one-record range is inserted at
								// the sorted position.
								m_selection.Insert(pos, new DataWrapC.SelectionObj(nRec, 1));
							}
						}
					}
					return true;
				}
				finally
				{
					// Runs on every exit from the try block, including the early returns, so each
					// toggle within the limit notifies listeners once.
					FireSelectionChanged();
				}
			}
		}
	}
}
