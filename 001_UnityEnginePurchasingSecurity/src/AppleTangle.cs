namespace UnityEngine.Purchasing.Security {
    public class AppleTangle
    {
        /// <summary>
        /// Convert.FromBase64String throws FormatException on malformed input, so any edit that
        /// breaks this string's Base64 form makes type initialisation fail the first time the class
        /// is used.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("lQ8JD5ETt829eCMRygSmXjsamFK/uLu+urm80J2Hub+6uLqzuLu+ugX5C+pMkdGDpRg4cs7CeuqyFJ9/vBPGp/I9ZwYRVnn9EXj8WP26xUvwugiL/LqEjInfl4WLi3WOjomIi+Ps4+nr/uPl5KrL//7i5fjj/vO7U7z1Sw3fUy0TM7jIcVJf+xT0K9iMid+XhI6cjp6hWuPNHvyDdH7hBx8U8IYuzQHRXpy9uUFOhcdEnuNbpboLSYyCoYyLj4+NiIi6CzyQCzmcup6Mid+OiZmHy/r65u+q2OXl/o1m97MJAdmqWbJOOzUQxYDhdaF2+Ovp/uPp76r5/uv+7+fv5P75pLqCoYyLj4+NiIuclOL+/vr5sKWl/c/0lcbh2hzLA07+6IGaCcsNuQALQ5P4f9eEX/XVEXiviTDfBcfXh3uMuoWMid+XmYuLdY6PuomLi3W6l+bvqsPk6aS7rLqujInfjoGZl8v6P7AnfoWEihiBO6ucpP5ftodR6JxK6bn9fbCNptxhUIWrhFAw+ZPFP+Tuqunl5O7j/uPl5Pmq5eyq//nvhRe3eaHDopBCdEQ/M4RT1JZcQbeq6+Tuqunv+P7j7OPp6/7j5eSq+vrm76rJ7/j+4+zj6ev+4+Xkqsv/pMosfc3H9YLUupWMid+XqY6SupygDMIMfYeLi4+Pirrou4G6g4yJ3+6/qZ/Bn9OXOR59fBYURdowS9Lat6ztqgC54H2HCEVUYSmlc9ng0e4Ii4qMg6AMwgx96e6Pi7oLeLqgjP7j7OPp6/7vqujzquvk86r66/j+joyZiN/Zu5m6m4yJ346AmYDL+vq6CI4xugiJKSqJiIuIiIuIuoeMgzu60mbQjrgG4jkFl1Tv+XXt1O82AZMDVHPB5n+NIai6iGKStHLag1k0fvkRZFjuhUHzxb5SKLRz8nXhQo+KiQiLhYq6CIuAiAiLi4puGyOD2O/m4+vk6e+q5eSq/uLj+arp7/jDUvwVuZ7vK/0eQ6eIiYuKiykIi7m80Lrou4G6g4yJ346MmYjf2buZ/uLl+OP+87ucup6Mid+OiZmHy/r9/aTr+vrm76Tp5eel6/r65u/p6yJW9Ki/QK9fU4Vc4V4orqmbfSsm9csiEnNbQOwWruGbWikxbpGgSZXtBYI+qn1BJqaq5fo8tYu6Bj3JRbqbjInfjoCZgMv6+ubvqsPk6aS7PZE3GciumKBNhZc8xxbU6ULBCp2VG1GUzdphj2fU8w6nYbwo3cbfZiEp+xjN2d9LJaXLOXJxafpHbCnGrLqujInfjoGZl8v6+ubvqsnv+P4KnqFa480e/IN0fuEHpMosfc3H9dMtj4P2ncrcm5T+WT0BqbHNKV/lquXsqv7i76r+4u/kquv6+ubj6ev65u+q2OXl/qrJy7qUnYe6vLq+uKrJy7oIi6i6h4yDoAzCDH2Hi4uL86rr+fn/5+/5quvp6e/6/uvk6e+uaGFbPfpVhc9rrUB75/JnbT+dnYLUugiLm4yJ35eqjgiLgroIi466h4yDoAzCDH2Hi4uPj4qJCIuLitamqunv+P7j7OPp6/7vqvrl5uPp8+jm76r5/uvk7uv47qr+7/jn+arr2iAAX1BudlqDjb06//+r");
        private static int[] order = new int[] { 49,7,55,48,28,11,58,30,18,37,12,51,46,35,25,19,29,48,23,57,43,22,45,28,31,30,43,56,34,39,55,49,43,39,50,55,38,56,50,51,50,54,48,45,56,59,57,49,57,59,52,54,58,55,58,55,58,59,58,59,60 };
        private static int key = 138;

        public static byte[] Data() {
        	return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
