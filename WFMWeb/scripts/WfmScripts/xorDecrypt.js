// LoginService (004) loads this file into its Script; xorDecrypt(value, seed) XORs each character with the seed's.
function xorDecrypt(value, seed) {
    var result = "";
    for (var i = 0; i < value.length; i++)
        result += String.fromCharCode(value.charCodeAt(i) ^ seed.charCodeAt(i % seed.length));
    return result;
}
