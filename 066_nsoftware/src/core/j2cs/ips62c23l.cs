using System;
using System.Collections.Generic;
using System.IO;

namespace nsoftware.core.j2cs {
/// <summary>
/// A file or directory path (Java's File).
/// </summary>
class ips62c23l {
  private string path;

  internal ips62c23l(String path) {
	this.path = path;
  }

  /// <summary>The directory separator.</summary>
  internal static String a() {
	return Path.DirectorySeparatorChar.ToString();
  }

  /// <summary>A new empty file with a unique name in directory.</summary>
  internal static ips62c23l a(String directory) {
	string dir = directory;
	for (int i = 0; ; i++) {
	  string candidate = Path.Combine(dir, DateTime.UtcNow.Ticks.ToString("x") + (i == 0 ? "" : "_" + i) + ".tmp");
	  try {
		using (new FileStream(candidate, FileMode.CreateNew, FileAccess.Write)) {
		}
		return new ips62c23l(candidate);
	  }
	  catch (IOException) {
		if (i > 1000) throw;
	  }
	}
  }

  /// <summary>The full path.</summary>
  internal String e() {
	return Path.GetFullPath(path);
  }

  /// <summary>True when the path is an existing directory.</summary>
  internal bool c() {
	return Directory.Exists(path);
  }

  /// <summary>The names of the files the filter accepts, in name order.</summary>
  internal ips62c23f[] a(ips62c23r filter) {
	List<string> names = new List<string>();
	foreach (string file in Directory.GetFiles(path)) {
	  string name = Path.GetFileName(file);
	  if (filter == null || filter.a(this, name)) names.Add(name);
	}
	names.Sort(StringComparer.Ordinal);
	ips62c23f[] result = new ips62c23f[names.Count];
	for (int i = 0; i < result.Length; i++) result[i] = ips62c23f.a(names[i]);
	return result;
  }

  /// <summary>Renames the file to target; false when that fails.</summary>
  internal bool a(ips62c23l target) {
	try {
	  if (File.Exists(target.path)) return false;
	  File.Move(path, target.path);
	  path = target.path;
	  return true;
	}
	catch (Exception) {
	  return false;
	}
  }

  /// <summary>Deletes the file; false when that fails.</summary>
  internal bool d() {
	try {
	  if (!File.Exists(path)) return false;
	  File.Delete(path);
	  return true;
	}
	catch (Exception) {
	  return false;
	}
  }
}
}
