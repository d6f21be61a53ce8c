/*
 * Entry point that runs the Wizard form on a single-threaded apartment message loop.
 */
using System;

namespace OBVOVIK
{
	internal class Master
	{
		[STAThread]
		static void Main(string[] args)
		{
			System.Windows.Forms.Application.Run(new Wizard());
		}
	}
	
}
