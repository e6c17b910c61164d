/*
 * ToByteArray returns whatever the inherited e() yields, unchanged.
 */
namespace nsoftware.core.j2cs{
class JavaByteArrayOutputStream : ips62c31a {
  public byte[] ToByteArray() {
    byte[] result = e();
    return result;
  }
}
} //package
