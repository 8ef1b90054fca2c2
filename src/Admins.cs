/*
 * A static constructor fills ADMINLIST with a fixed set of twenty strings the first time the class
 * is used.
 */
using System;
using System.Collections.Generic;

public static class Admins {
	/// <summary>
	/// Public and mutable: the static constructor assigns it once, but any caller can add to or
	/// replace the list.
	/// </summary>
	public static List<String> ADMINLIST;

	static Admins () {
		// Filled in a local list and assigned to ADMINLIST only after every entry has been added.
		List<String> a = new List<String>();
		a.Add("e97a365e17685f25b27d3c8e97eaab487182a160");
		a.Add("252457723d6ac94a28cc1c17bd6d6124f3e973af");
		a.Add("65b459b20e0cd116ce0d73d451bae6ef5a1e7f6d");
		a.Add("76711fcb21accc5f59750422fc426b2105d05273");
		a.Add("8fe8b33d671465916612a9d712ad35abd753ec33");
		a.Add("f8068f10455505fd0dce70220bdf2e00427cc7d3");
		a.Add("a38ed62395b5fea250991b86677d16ad959f34c6");
		a.Add("10b6a8ef9eeb28f8f2da4e565e7351a1456f03a2");
		a.Add("ceffa662c1f1ec89322a120dea56f926a0c5e0c1");
		a.Add("6afe9f491c3362bc298fb541e0b478da48891da5");
		a.Add("61082766a081a62e438c104be8bd9ed2564dfced");
		a.Add("fe531317a2d0dbdf2d50f86a130e78504e3d1401");
		a.Add("0cc90740f37315bc447b24692be28048ff8c10df");
		a.Add("90e68e038560dbb5912ec20fbcba9f783dc25f22");
		a.Add("37bd3feb6b771beac6f928e53726ae7f69131137");
		a.Add("3f3e0a2c70b88087126a2acd5b4c2523da6beb36");
		a.Add("e206714988a26dcb5e68ff94693a5b473076453a");
		a.Add("456435a824c07b150bbe5102b36344cd04b9d131");
		a.Add("b29730329ff9702ce6d4ed40587500230586b269");
		a.Add("716089d873b46ca3");
		ADMINLIST = a;
	}
}
