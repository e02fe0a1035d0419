// Undoes the XOR scrambling the login page applies to the password before it is posted:
// each character code of the password was XORed with the character code of the seed at the
// same position (the seed repeats), and the result written as four hex digits per character.
// LoginService loads this file into a ScriptControl; call xorDecrypt(scrambled, seed).
function xorDecrypt(scrambled, seed) {
    if (scrambled == null || scrambled === "") return "";
    if (seed == null || seed === "") throw new Error("xorDecrypt: the seed is empty");
    if (scrambled.length % 4 !== 0 || /[^0-9a-fA-F]/.test(scrambled))
        throw new Error("xorDecrypt: not a scrambled value");
    var plain = "";
    for (var i = 0; i < scrambled.length / 4; i++) {
        var code = parseInt(scrambled.substr(i * 4, 4), 16);
        plain += String.fromCharCode(code ^ seed.charCodeAt(i % seed.length));
    }
    return plain;
}
