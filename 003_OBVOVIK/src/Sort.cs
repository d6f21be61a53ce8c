/*
 * Orders ListView rows by their text: when both texts split into four dot-separated parts, the
 * parts are compared one by one as decimal numbers, otherwise case-insensitively as strings.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace OBVOVIK
{
	public class Sort: IComparer
	{
		private 
			CaseInsensitiveComparer	ciComparer;

		public Sort()
		{
			ciComparer = new CaseInsensitiveComparer();
		}

		public int Compare(object o1, object o2)
		{
			string			s1 = ((ListViewItem)o1).Text;
			string			s2 = ((ListViewItem)o2).Text;
			string[]		array1;
			string[]		array2;
			int				i, result;
			try
			{
				array1 = s1.Split('.');
				array2 = s2.Split('.');

				if( array1.Length == 4 && array2.Length == 4 ) {
					for( i = 0; i < 4; i++ ) {
						if( Convert.ToInt32(array1[i], 10) > Convert.ToInt32(array2[i], 10) ) {
							return 1;
						} else if( Convert.ToInt32(array1[i], 10) < Convert.ToInt32(array2[i], 10) ) {
							return -1;
						}
					}
					return 0;
				}
				result =  ciComparer.Compare(s1, s2);
			}
			catch
			{
				result =  ciComparer.Compare(s1, s2);
			}
			return result;
		}
	}
}
