/*
 * A fixed-size set-associative cache. Keys hash into a prime number of sets, and each set is a
 * ring of nBucketSize slots. Enter writes at the set's next slot, overwriting in ring order once
 * the set is full. Fetch scans the used slots for an Equals match and moves next to the slot after
 * the hit. Present is Fetch returning non-null, so a stored null data value counts as absent.
 */
using System;

namespace TaldaRio
{
public class SetAssociateCache
{
  public SetAssociateCache(int nTotalSize, int nBucketSize)
  {
	m_nBucketSize = nBucketSize;
    // Example: total 100 with bucket size 8 gives 12, rounded up to the prime 13, so 13 sets hold
    // 104 slots.
    m_nNumEntries = NextPrime(nTotalSize/m_nBucketSize);
    if (m_nNumEntries <= 0)
      m_nNumEntries = 1;
    m_table = new Entry[m_nNumEntries];
	for (int i = 0; i < m_nNumEntries; i++)
	{
		// Entry is a struct, so Init must run on the array element itself to take effect.
		m_table[i].Init(m_nBucketSize);
	}
  }
  public void Clear()
  {
  	for (int i = 0; i < m_nNumEntries; i++)
	{
		m_table[i].Clear();
	}
  }
  public bool Present(object key)
  {
    // The remainder is taken before Abs, so the index stays within 0..m_nNumEntries-1 even for
    // negative hash codes.
    int hashVal = Math.Abs(key.GetHashCode() % m_nNumEntries);
	return m_table[hashVal].Fetch(key) != null;
  }

  public object Fetch(object key)
  {
    int hashVal = Math.Abs(key.GetHashCode() % m_nNumEntries);
	return m_table[hashVal].Fetch(key);
  }

  
  public void Enter(object key, object data)
  {
    int hashVal = Math.Abs(key.GetHashCode() % m_nNumEntries);
    m_table[hashVal].Enter(key, data);
  }

 private int NextPrime(int val)
 {
    // Even values become odd first, then only odd candidates are tried; IsPrime treats 1 as prime,
    // so 0 yields 1.
    if (val%2 == 0)
        val++;
    while (!IsPrime(val))
        val+=2;
    return val;
 }

 private bool IsPrime(int val)
 {
    for (int i = 2 ; i*i <= val ; i++)
    {
        if ((val%i)==0)
          return false;
    }
    return true;
 }

 private struct Entry
 {
    public void Init(int nBucketSize)
	{
		next = 0;
        filled = 0;
        bucket = new Bucket[nBucketSize];
	}
	
	public void Clear()
	{
		for (int i = 0; i < bucket.Length; i++)
		{
			bucket[i].data = null;
			bucket[i].key = null;
		}
		next = 0;
		filled = 0;
	}
	
	public void Enter(object key, object data)
	{
		bucket[next].key = key;
		bucket[next].data = data;
		// filled counts the used slots; it rises until the ring first wraps and then stays equal
		// to the bucket length.
		if (filled == next)
			filled++;
		next = ((next + 1) % bucket.Length);
	}

	public object Fetch(object key)
	{
		for (int i = 0; i < filled; i++)
		{
		  if ((bucket[i].key).Equals(key))
		  {
			// A hit makes the next Enter in this set overwrite the slot after the hit. This
			// persists because Fetch is called on the array element.
			next = ((i + 1) % bucket.Length);
			return bucket[i].data;
		  }
		}
		return null;
	}
 

    Bucket[] bucket;
    int next;
    int filled;

    private struct Bucket
     {
       public object key;
       public object data;
     };

 };

 private Entry[] m_table ;
 private int m_nNumEntries; //should be prime
 private int m_nBucketSize;
}
}
